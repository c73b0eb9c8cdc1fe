/*
 * Models one collectible in a collection, with its type, graphics and translations built from
 * nested objects on update. Per-user progress is not part of this payload. It is attached
 * afterwards by Collection.AddUserCollectibles, or created locally by AddItemCollected, which then
 * raises the stored amount.
 */
using System.Collections;

namespace TaldaRio.Model.Collection
{
    public class Collectible : SFSObjectWrapper<Collectible>
    {
        public Collectible(object obj) : base(obj)
        {
        }

        public int Id => GetInt("id", -1);

        public string Uid => GetString("uid", string.Empty);

        public int Order => GetInt("order", 0);
        public CollectibleType Type { get; private set; }
        public GraphicResourcesData GraphicResources { get; private set; }
        public Translation Translated { get; private set; }
        public UserCollectibleSummary UserCollectibleSummary { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            Type = CreateOrNull<CollectibleType>(GetObject("type", new Hashtable()));
            GraphicResources = CreateOrNull<GraphicResourcesData>(GetObject("graphicResources", new Hashtable()));
            Translated = CreateOrNull<Translation>(GetObject("translated", new Hashtable()));
        }

        public void AddUserCollectibleSummary(UserCollectibleSummary userCollectibleSummary)
        {
            UserCollectibleSummary = userCollectibleSummary;
        }

        /// <summary>
        /// With no summary attached yet, an empty one is created whose Amount reads 0, so a first
        /// call with the default amount leaves 1. With an existing Amount of 2, a call with amount
        /// 3 leaves 5.
        /// </summary>
        public void AddItemCollected(int amount = 1)
        {
            if (UserCollectibleSummary == null)
            {
                AddUserCollectibleSummary(CreateOrEmpty<UserCollectibleSummary>(new Sfs2X.Entities.Data.SFSObject()));
            }

            UserCollectibleSummary.UpdateAmount(UserCollectibleSummary.Amount + amount);
        }
    }
}
