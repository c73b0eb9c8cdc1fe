/*
 * List data source for collectibles. UpdateCollectibles clears the current entries, adds each
 * given collectible in order, and calls NotifyChanged once after the loop.
 */
using System.Collections.Generic;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Collection
{
    public class CollectibleListProvider : ListDataProvider<Collectible>
    {
        public CollectibleListProvider(int capacity = 0) : base(capacity)
        {
        }

        public CollectibleListProvider(List<Collectible> collectibles) : base(collectibles)
        {
        }

        public void UpdateCollectibles(List<Collectible> collectibles)
        {
            Clear();
            foreach (var collectible in collectibles)
            {
                Add(collectible);
            }
            NotifyChanged();
        }
    }
}
