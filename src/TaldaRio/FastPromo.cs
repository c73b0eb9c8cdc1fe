/*
 * Describes one fast promo: its id and uid, its type parsed from a string, the amount granted and
 * the benefits it gives, each paired with a quantity.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
    public class FastPromo : SFSObjectWrapper<FastPromo>
    {
        public FastPromo(object obj) : base(obj)
        {
        }

        public int Id => GetInt("id", -1);

        public string Uid => GetString("uid", string.Empty);

        /// <summary>
        /// Uses MANUAL as the fallback value for "type".
        /// </summary>
        public FastPromoType Type => GetEnumFromStr("type", FastPromoType.MANUAL);

        public int GrantedAmount => GetInt("grantedAmount", -1);

        public List<BenefitQuantity> Benefits;

        public override void UpdateObject()
        {
            base.UpdateObject();
            Benefits = CreateFromArray<BenefitQuantity>(GetCollection("benefits", new ArrayList()));
        }
    }
}
