/*
 * Classifies a user summary by its type uid when updated. COMMON, UNCOMMON and RARE map to their
 * own categories, and any other uid, including an empty one, becomes All. All is also the default
 * filter of the achieved-count methods in Collection and CollectionsGroup.
 */
using Sfs2X.Entities.Data;

namespace TaldaRio.Model.Collection
{
    public class UserCollectionSummaryType : SFSObjectWrapper<UserCollectionSummaryType>
    {
        public enum SummaryCategory
        {
            All,
            Common,
            Uncommon,
            Rare
        }

        public UserCollectionSummaryType(object obj) : base(obj)
        {
        }

        public string Uid => GetString("uid", string.Empty);

        public SummaryCategory Category { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Category = GetCollectionType();
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so a uid of "common" yields All.
        /// </summary>
        private SummaryCategory GetCollectionType()
        {
            switch (Uid)
            {
                case "COMMON": return SummaryCategory.Common;
                case "UNCOMMON": return SummaryCategory.Uncommon;
                case "RARE": return SummaryCategory.Rare;
                default: return SummaryCategory.All;
            }
        }
    }
}
