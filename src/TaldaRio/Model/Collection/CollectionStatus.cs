/*
 * Parses the status of a single collection along with its group. The user's summaries and
 * per-collectible progress arrive as keys beside "collection", so they are attached to the built
 * Collection after it is created. The summaries are attached first, then the collectibles, and the
 * group is read last.
 */
using System.Collections;

namespace TaldaRio.Model.Collection
{
    public class CollectionStatus : SFSObjectWrapper<CollectionStatus>
    {
        public CollectionStatus(object obj) : base(obj)
        {
        }

        public Collection Collection { get; private set; }

        public CollectionsGroup Group { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Collection = CreateOrEmpty<Collection>(GetObject("collection", new Hashtable()));
            Collection.AddUserCollectionSummary(CreateFromArray<UserCollectionSummary>(GetCollection("collectionUserSummary", new Sfs2X.Entities.Data.SFSArray())));
            Collection.AddUserCollectibles(GetHash("userCollectibles", new Hashtable()));
            Group = CreateOrEmpty<CollectionsGroup>(GetObject("collectionGroup", new Hashtable()));
        }
    }
}
