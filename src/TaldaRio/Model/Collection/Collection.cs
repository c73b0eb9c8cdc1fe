/*
 * Models one collection: graphics, prizes, collectibles, translations and the user's progress
 * summaries. Static data is read on update, while user summaries and per-collectible progress are
 * attached afterwards by CollectionStatus or CollectionsGroup. The query methods count achieved
 * and total collectibles by category and report whether a prize is pending or the reward is a
 * chest.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Model.Collection
{
    public class Collection : SFSObjectWrapper<Collection>
    {
        public Collection(object obj) : base(obj)
        {
        }

        public int Id => GetInt("id", -1);

        public string Uid => GetString("uid", string.Empty);

        public int Order => GetInt("order", 0);
        public GraphicResourcesData GraphicResources { get; private set; }
        public List<CollectionPrize> CollectionPrizes { get; private set; }
        public List<Collectible> Collectibles { get; private set; }
        public int CollectiblesAmount => GetInt("collectiblesAmount", 0);
        public Translation Translated { get; private set; }
        public List<UserCollectionSummary> UserCollectionSummary { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            GraphicResources = CreateOrNull<GraphicResourcesData>(GetObject("graphicResources", new Hashtable()));
            CollectionPrizes = CreateFromArray<CollectionPrize>(GetCollection("collectionPrizes", new ArrayList()));
            Collectibles = CreateFromArray<Collectible>(GetCollection("collectibles", new ArrayList()));
            Translated = CreateOrNull<Translation>(GetObject("translated", new Hashtable()));
            // Starts as an empty list, so HasPrizeAvailable returns false and the achieved counts
            // are 0 until a summary list is attached.
            UserCollectionSummary = new List<UserCollectionSummary>();
        }

        public void AddUserCollectionSummary(List<UserCollectionSummary> userCollectionSummary)
        {
            UserCollectionSummary = userCollectionSummary;
        }

        /// <summary>
        /// userCollectibles is keyed by collectible uid. Only collectibles with a matching key
        /// receive a summary; the others keep whatever they had before.
        /// </summary>
        public void AddUserCollectibles(Hashtable userCollectibles)
        {
            if (Collectibles == null)
            {
                return;
            }

            foreach (var collectible in Collectibles)
            {
                if (userCollectibles.ContainsKey(collectible.Uid))
                {
                    var collectibleSummaryUser = CreateOrNull<UserCollectibleSummary>(userCollectibles[collectible.Uid]);
                    collectible.AddUserCollectibleSummary(collectibleSummaryUser);
                }
            }
        }

        /// <summary>
        /// Sums UniqueAmount over the summaries whose type category equals category. All is also
        /// the category of any unrecognised type uid, so the default call counts only those
        /// summaries, not every one. For example, a Common summary with 3 and an unrecognised one
        /// with 7 give 7.
        /// </summary>
        public int GetAchievedCollectiblesByType(UserCollectionSummaryType.SummaryCategory category = UserCollectionSummaryType.SummaryCategory.All)
        {
            var achieved = 0;
            UserCollectionSummary.FindAll(u => { return u.Type.Category == category; }).ForEach(s => { achieved += s.UniqueAmount; });

            return achieved;
        }

        public int GetTotalCollectiblesByType(CollectibleType.CollectibleCategory category)
        {
            var total = 0;

            // Counts the loaded collectibles whose type has the given category; unrecognised type
            // uids count under None.
            Collectibles.FindAll(c => { return c.Type.Category == category; }).ForEach(s => { total++; });

            return total;
        }

        public bool HasPrizeAvailable()
        {
            foreach (var summary in UserCollectionSummary)
            {
                if (summary.PendingToBeCollected)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasChestReward()
        {
            // Returns false only when there is exactly one prize with exactly one benefit whose
            // description is not "chest"; every other shape counts as a chest. The count checks
            // come first, so the [0] indexing is never reached on an empty list.
            return CollectionPrizes.Count == 0 || CollectionPrizes[0].Benefits.Count == 0 || CollectionPrizes.Count > 1 ||
                   CollectionPrizes[0].Benefits.Count > 1 || CollectionPrizes[0].Benefits[0].Description == "chest";
        }
    }
}
