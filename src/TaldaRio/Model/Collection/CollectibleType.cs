/*
 * Classifies a collectible by its type uid when updated. Only the exact uppercase uids COMMON,
 * UNCOMMON and RARE map to a category; any other value, including an empty or missing uid, becomes
 * None.
 */
namespace TaldaRio.Model.Collection
{
    public class CollectibleType : SFSObjectWrapper<CollectibleType>
    {
        public enum CollectibleCategory
        {
            None,
            Common,
            Uncommon,
            Rare
        }

        public CollectibleType(object obj) : base(obj)
        {
        }
        
        public string Uid => GetString("uid", string.Empty);
        public CollectibleCategory Category { get; private set; }
        
        public override void UpdateObject()
        {
            base.UpdateObject();
            Category = GetCollectibleType();
        }

        /// <summary>
        /// Category is stored in UpdateObject while Uid is read live, so a changed uid is not
        /// reflected in Category until the next update.
        /// </summary>
        private CollectibleCategory GetCollectibleType()
        {
            switch (Uid)
            {
                case "COMMON": return CollectibleCategory.Common;
                case "UNCOMMON": return CollectibleCategory.Uncommon;
                case "RARE": return CollectibleCategory.Rare;
                default: return CollectibleCategory.None;
            }
        }
    }
}
