/*
 * Hashable record of one mission reward: its kind, a type string, whether the client shows it
 * (declared default true), when it fires, a value, an optional item and an amount. The raw
 * description string stays private and is exposed as the BenefitDesc enum, which is derived on
 * every read.
 */
using UnityEngine;

namespace TaldaRio.Quests
{
    [CaseBehaviour(CaseBehaviourType.None)]
    public class MissionBenefit : Hashable
    {
        public MissionBenefit()
        {
        }

        [HashableField("id", -1, "Id")] public int Id { get; private set; }

        [HashableField("description", null, "Description")]
        private readonly string description;
        public BenefitDesc Description
        {
            get
            {
                // Exact string match, for example "lobby.coins" gives LobbyCoins. Any unlisted
                // value, or null, gives Unknown.
                switch (description)
                {
                    case "lobby.badge":
                        return BenefitDesc.LobbyBadge;
                    case "lobby.coins":
                        return BenefitDesc.LobbyCoins;
                    case "lobby.credits":
                        return BenefitDesc.LobbyCredits;
                    case "lobby.points":
                        return BenefitDesc.LobbyPoints;
                    case "lobby.item":
                        return BenefitDesc.LobbyItem;
                    case "chest":
                        return BenefitDesc.Chest;
                    default:
                        return BenefitDesc.Unknown;
                }
            }
            // The empty setter discards assignments, so Description always reflects the private
            // description field.
            private set { }
        }

        public enum BenefitDesc
        {
            /// <summary>
            /// Unknown is -1, and the rest count up from 0: LobbyBadge is 0 and Chest is 5.
            /// </summary>
            Unknown = -1,
            LobbyBadge,
            LobbyCoins,
            LobbyCredits,
            LobbyPoints,
            LobbyItem,
            Chest
        }

        [HashableField("type", null, "Type")] public string Type { get; private set; }

        [HashableField("showOnClient", true, "ShowOnClient")]
        public bool ShowOnClient { get; private set; }

        [HashableField("fireWhen", null, "FireWhen")]
        public string FireWhen { get; private set; }

        [HashableField("value", 0L, "Value")] public long Value { get; private set; }

        [HashableField("item", null, "Item")] public Item Item { get; private set; }

        [HashableField("amount", 0L, "Amount")]
        public int Amount { get; private set; }
    }
}
