// Stand-in for Unity IAP's product types (UnityEngine.Purchasing.Product, ProductDefinition, ProductMetadata, ProductCollection, ProductType).
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public class ProductDefinition
    {
        /// <summary>
        /// The store-specific ID is always the plain ID; the real class can take a separate one.
        /// </summary>
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    // No store answers here, so the store's texts and prices stay empty.
    public class ProductMetadata
    {
        public string localizedPriceString { get; } = string.Empty;
        public string localizedTitle { get; } = string.Empty;
        public string localizedDescription { get; } = string.Empty;
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true; Unity IAP sets it from the store's answer.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product[] all { get; private set; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }
}
