/*
 * Pairs a quantity with a nested benefit object, both read from a server payload.
 */
using TaldaRio.REST.Minigames;

namespace TaldaRio
{
    public class BenefitQuantity : SFSObjectWrapper<BenefitQuantity>
    {
        public BenefitQuantity(object obj) : base(obj)
        {
        }

        /// <summary>
        /// Reads -1 when the "quantity" key is absent.
        /// </summary>
        public int Quantity => GetInt("quantity", -1);

        public BenefitWrapper Benefit { get; private set; }


        public override void UpdateObject()
        {
            base.UpdateObject();
            // A missing "benefit" key reaches CreateOrNull as null.
            Benefit = CreateOrNull<BenefitWrapper>(GetObject("benefit", null));
        }
    }
}
