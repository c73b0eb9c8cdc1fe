/*
 * Payment provider entry for Fortumo that adds a product list to the inherited enabled flag and
 * looks products up by id.
 */
#region namespaces

using System;
using TaldaRio.Extensions;


#endregion

namespace TaldaRio.Settings
{
    public class FortumoProviderHash : PaymentProviderHash
    {
        #region Public Properties
        #region products
        [HashableField("products", null, "Products")]
        private FortumoProductHash[] products;

        public FortumoProductHash[] Products
        {
            get { return products; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Scans the products in order and returns the first one whose ProductId equals id exactly,
        /// or null when none match. Products and each ProductId must be non-null, or the loop
        /// throws.
        /// </summary>
        public FortumoProductHash GetProductWithId(string id)
        {
            foreach (FortumoProductHash productHash in products)
            {
                if (productHash.ProductId.Equals(id))
                {
                    return productHash;
                }
            }
            return null;
        }
    }

}
