/*
 * Models a group of collections with an end date, graphics and translations. User summaries arrive
 * in one table keyed by collection uid, and AddUserCollectionsSummary splits them among the
 * group's collections. The totals and expiry checks then read from those collections and the end
 * date.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Model.Collection
{
    public class CollectionsGroup : SFSObjectWrapper<CollectionsGroup>
    {
        public CollectionsGroup(object obj) : base(obj)
        {
        }

        public int Id => GetInt("id", -1);

        public string Uid => GetString("uid", string.Empty);

        public long EndDate => GetLong("endDate", 0);

        public int Order => GetInt("order", 0);

        public GraphicResourcesData GraphicResources { get; private set; }
        public List<Collection> Collections { get; private set; }
        public Translation Translated { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            GraphicResources = CreateOrNull<GraphicResourcesData>(GetObject("graphicResources", new Hashtable()));
            Collections = CreateFromArray<Collection>(GetCollection("collections", new ArrayList()));
            Translated = CreateOrNull<Translation>(GetObject("translated", new Hashtable()));
        }

        /// <summary>
        /// Replaces the whole collection list; summaries attached to the previous collection
        /// objects are not carried over.
        /// </summary>
        public void AddCollections(List<Collection> collections)
        {
            Collections = collections;
        }

        public void AddUserCollectionsSummary(Hashtable userCollectionsSummary)
        {
            if (Collections == null)
            {
                return;
            }

            foreach (var collection in Collections)
            {
                if (userCollectionsSummary.ContainsKey(collection.Uid))
                {
                    // Each table value is cast to ICollection, so it must be a collection of
                    // summary entries.
                    var summaryUser = CreateFromArray<UserCollectionSummary>((ICollection) userCollectionsSummary[collection.Uid]);
                    collection.AddUserCollectionSummary(summaryUser);
                }
            }
        }

        /// <summary>
        /// Adds each collection's GetAchievedCollectiblesByType for the same category, so the
        /// default All has the same meaning here as it does there.
        /// </summary>
        public int GetAchievedCollectibles(UserCollectionSummaryType.SummaryCategory type = UserCollectionSummaryType.SummaryCategory.All)
        {
            var achievedCollectibles = 0;
            foreach (var collection in Collections)
            {
                achievedCollectibles += collection.GetAchievedCollectiblesByType(type);
            }

            return achievedCollectibles;
        }

        /// <summary>
        /// Sums the server-reported collectiblesAmount of each collection rather than counting
        /// loaded Collectible entries; collections reporting 10 and 15 give 25.
        /// </summary>
        public int GetTotalCollectibles()
        {
            var totalCollectibles = 0;
            foreach (var collection in Collections)
            {
                totalCollectibles += collection.CollectiblesAmount;
            }
            return totalCollectibles;
        }

        /// <summary>
        /// An EndDate of 0 or less means the group never expires. Otherwise, the group expires once
        /// the offset-adjusted end time is earlier than the current time in milliseconds.
        /// </summary>
        public bool IsGroupExpired()
        {
            return EndDate > 0 && GetExpirationDate() < TimeUtils.CurrentTimeMillis();
        }

        /// <summary>
        /// Expiry checks compare this converted value, not the raw EndDate.
        /// </summary>
        public long GetExpirationDate()
        {
            return TimeUtils.GetOffsetedTimeSpanInMiliSeconds(EndDate);
        }
    }
}
