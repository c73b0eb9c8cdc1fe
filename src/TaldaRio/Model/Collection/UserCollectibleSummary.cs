/*
 * Per-user progress for one collectible: the amount owned, the first and last achievement times,
 * and a version.
 */
namespace TaldaRio.Model.Collection
{
    public class UserCollectibleSummary : SFSObjectWrapper<UserCollectibleSummary>
    {
        public UserCollectibleSummary(object obj) : base(obj)
        {
        }

        public int Id => GetInt("id", -1);

        public int Amount => GetInt("amount", 0);

        public long LastAchievedAt => GetLong("lastAchievedAt", 0);

        public long FirstAchievedAt => GetLong("firstAchievedAt", 0);
        public int Version => GetInt("version", 0);

        public override void UpdateObject()
        {
            base.UpdateObject();
        }

        /// <summary>
        /// Writes the new total under the same "amount" key that Amount reads, which is how
        /// AddItemCollected's increment becomes visible.
        /// </summary>
        public void UpdateAmount(int amount)
        {
            SetInt("amount", amount);
        }
    }
}
