/*
 * Parses the reply to opening a fast promo: a grant flag, a status read from a string, and the
 * promo itself.
 */
namespace TaldaRio
{
    public class FastPromoResponse : SFSObjectWrapper<FastPromoResponse>
    {
        public FastPromoResponse(object obj) : base(obj)
        {
        }

        public bool IsGranted => GetBool("isGranted", false);

        public FastPromoStatus Status { get; private set; }

        public FastPromo FastPromo { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            // KO_INVALID_PROMO is the fallback value; IsOk is true only when the status equals OK.
            Status = GetEnumFromStr("status", FastPromoStatus.KO_INVALID_PROMO);
            FastPromo = CreateOrNull<FastPromo>(GetObject("fastPromo", new System.Collections.Hashtable()));
        }

        public bool IsOk()
        {
            return Status.Equals(FastPromoStatus.OK);
        }
    }
}
