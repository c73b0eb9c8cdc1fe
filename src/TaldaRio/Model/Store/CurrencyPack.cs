/*
 * Wraps one store currency pack. Price, title, currency type and payment UID are read from the
 * wrapped data on each access, while the filter benefits list and the graphic resource are built
 * in UpdateObject. Packs compare equal by IdCurrencyPack alone.
 */
using System.Collections.Generic;

namespace TaldaRio.Model.Store
{
    /// <summary>
    /// Object with CurrencyPack information.
    /// </summary>
    public class CurrencyPack : SFSObjectWrapper<CurrencyPack>
    {
        public int IdCurrencyPack => GetInt("idCurrencyPack", -1);
        public int Amount => GetInt("amount");
        public CurrencyType? CurrencyType => CurrencyTypeConv.FromInt(GetInt("currencyType"));
        public string Image => GetString("image");
        public string Title => GetString("title");
        public string Description => GetString("description");
        public CurrencyPackFilterGr GraphicResource { get; private set; }
        public int IdCurrencyPackFilter => GetInt("idCurrencyPackFilter", -1);
        public string PaymentUID => GetString("paymentUid");
        public string FormatPrice => GetString("formatPrice", "?");
        public double Value => GetDouble("value");
        public string Currency => GetString("currency");
        public string PaymentDescription => GetString("paymentDescription");

        public List<FilterBenefitsModel> FilterBenefits { get; private set; }

        public CurrencyPack(object obj) : base(obj) { }

        public override void UpdateObject()
        {
            FilterBenefits = SFSObjectWrapper<FilterBenefitsModel>.CreateFromArray(GetCollection("filterBenefits", new System.Collections.Hashtable()));
            GraphicResource = SFSObjectWrapper<CurrencyPackFilterGr>.CreateOrNull(GetObject("currencyPackFilterGr"));
        }
        
        /// <summary>
        /// Inherited Method from Object
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Equality needs the exact same runtime type and the same IdCurrencyPack. Two packs
            // with id 7 are equal even if their prices or titles differ, and an instance of a
            // subclass never equals a plain CurrencyPack.
            return obj.GetType() == GetType() && IdCurrencyPack == ((CurrencyPack)obj).IdCurrencyPack;
        }

        /// <summary>
        /// Inherited Method from Object
        /// </summary>
        public override int GetHashCode()
        {
            // Returning the id keeps hashing consistent with Equals: equal packs share an id, so
            // they share a hash, such as 7.
            return IdCurrencyPack;
        }
    }
}
