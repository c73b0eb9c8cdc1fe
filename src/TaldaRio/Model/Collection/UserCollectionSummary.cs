/*
 * Per-user progress for one collection in one category: total and unique amounts, dates, and flags
 * for whether the prize is pending or already collected.
 */
namespace TaldaRio.Model.Collection
{
    public class UserCollectionSummary : SFSObjectWrapper<UserCollectionSummary>
    {
        public UserCollectionSummary(object obj) : base(obj)
        {
        }

        public int Id => GetInt("id", -1);

        public long CollectedDate => GetLong("collectedDate", 0);

        public long LastUpdate => GetLong("lastUpdate", 0);

        public int Amount => GetInt("amount", 0);

        public int UniqueAmount => GetInt("uniqueAmount", 0);

        public UserCollectionSummaryType Type { get; private set; }

        public int Version => GetInt("version", 0);

        public bool PendingToBeCollected => GetBool("pendingToBeCollected", false);

        public bool Collected => GetBool("collected", false);

        public override void UpdateObject()
        {
            base.UpdateObject();
            // The type is built from a null default when "type" is missing; HasType is true only
            // when Type exists and has a non-empty uid.
            Type = CreateOrEmpty<UserCollectionSummaryType>(GetObject("type", null));
        }

        public bool HasType()
        {
            return Type != null && !string.IsNullOrEmpty(Type.Uid);
        }
    }
}
