/*
 * Wraps a server object and reads its "id" and "hidden" fields. Type maps two exact ids to Pairs
 * and Turbo and any id starting with "giftcard" to GiftCard, with every other id giving
 * Unsupported.
 */
using TaldaRio;

namespace TaldaRio
{
    public class EquipmentTypeApiRest : SFSObjectWrapper<EquipmentTypeApiRest>
    {
        public enum TypeEnum
        {
            Unsupported = -1,
            GiftCard,
            Pairs,
            Turbo
        }

        public EquipmentTypeApiRest(object obj) : base(obj) { }

        public string Id
        {
            // A missing id reads as empty, which Type maps to Unsupported.
            get { return GetString("id", string.Empty); }
        }

        public bool Hidden
        {
            get { return GetBool("hidden", false); }
        }

        public TypeEnum Type
        {
            get
            {
                switch (Id)
                {
                    case "lobby.pair.game":
                        return TypeEnum.Pairs;
                    case "lobby.fast.game":
                        return TypeEnum.Turbo;
                }

                // This runs only after both exact ids fail to match.
                if (IsGiftCard())
                {
                    return TypeEnum.GiftCard;
                }

                return TypeEnum.Unsupported;
            }
        }

        bool IsGiftCard()
        {
            return Id.StartsWith("giftcard");
        }
    }
}
