/*
 * UserPayments wraps a server object, exposing its paging fields and a Payments list.
 * PlatformPayments is a hidden persistent singleton that implements the payment-system interface,
 * with GenericProduct identified by its SKU. Init must supply the UnityIAP instance before
 * BeginPurchase, which hands the SKU to it. Price labels come from StoreController.
 */
using System.Collections.Generic;
using TaldaRio;
using Sfs2X.Entities.Data;
using UnityEngine;

public class UserPayments : SFSObjectWrapper<UserPayments>
{
	public UserPayments(object obj) : base(obj) { }

	public List<Payment> Payments { get; private set; }
    
    public int FirstResult
    {
	    get { return GetInt("firstResult"); }
    }	
    
    public int MaxResults
    {
	    get { return GetInt("maxResults"); }
    }    
    public int PaymentsCount
    {
	    get { return GetInt("paymentsCount"); }
    }
    
    public override void UpdateObject()
    {
	    base.UpdateObject();
	    // Rebuilt on every UpdateObject, with an empty SFSArray supplied as the default when
	    // "payments" is absent.
	    Payments = SFSObjectWrapper<Payment>.CreateFromArray(GetCollection("payments", new SFSArray()));
    }
}

namespace TaldaRio
{
    public class PlatformPayments : PersistentSingleton<PlatformPayments, HideInHierarchy>,
    IPaymentSystem<PlatformPayments, PlatformPayments.GenericProduct>
    {
        public class GenericProduct : IProduct<PlatformPayments, GenericProduct>
        {
            public GenericProduct(string sku)
            {
                this.sku = sku;
            }

            public string sku { get; private set; }

            /// <summary>
            /// Hash and equality both rest only on sku, so two products with the same SKU are
            /// interchangeable as keys. A null sku hashes to 0.
            /// </summary>
            public override int GetHashCode()
            {
                return (sku != null) ? sku.GetHashCode() : 0;
            }

            public override bool Equals(object other)
            {
                GenericProduct otherProduct = other as GenericProduct;
                if (otherProduct == null)
                {
                    return false;
                }

                if (sku != otherProduct.sku)
                {
                    return false;
                }

                return true;
            }
        }

        UnityIAP unityIap;
        
        public void Init(UnityIAP unityIap)
        {
            this.unityIap = unityIap;
        }
        
        public string GetProductPriceLabel(GenericProduct product)
        {
            return StoreController.Instance.GetProductPriceLabel(product.sku);
        }

        /// <summary>
        /// Passes only the SKU to unityIap. This throws if Init has not run.
        /// </summary>
        public void BeginPurchase(GenericProduct product, PaymentZone z,
            OnPurchaseFinishedDelegate callback)
        {
            unityIap.BuyProduct(product.sku);
        }
    }
}
