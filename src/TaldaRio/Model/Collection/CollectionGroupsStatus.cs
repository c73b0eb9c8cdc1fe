/*
 * Parses the all-collections status. It first builds the groups, then hands the
 * userSummaryByCollection table, keyed by collection uid, to each group so that matching
 * collections receive their user summaries. Groups must be assigned before that call, because a
 * null Groups makes the distribution return without doing anything.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Model.Collection
{
    public class CollectionGroupsStatus : SFSObjectWrapper<CollectionGroupsStatus>
    {
        public CollectionGroupsStatus(object obj) : base(obj)
        {
        }

        public List<CollectionsGroup> Groups { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Groups = CreateFromArray<CollectionsGroup>(GetCollection("groups", new ArrayList()));
            AddUserCollectionsSummary(GetHash("userSummaryByCollection", new Hashtable()));
        }

        private void AddUserCollectionsSummary(Hashtable userCollectionsSummary)
        {
            if (Groups == null)
            {
                return;
            }
            foreach (var group in Groups)
            {
                group.AddUserCollectionsSummary(userCollectionsSummary);
            }
        }
    }

}
