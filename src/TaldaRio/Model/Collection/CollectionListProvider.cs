/*
 * List data source for collections. UpdateCollections clears the current entries, adds each given
 * collection in order, and calls NotifyChanged once after the loop.
 */
using System.Collections.Generic;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Collection
{
    public class CollectionListProvider: ListDataProvider<Collection>
    {
        public CollectionListProvider(int capacity = 0) : base(capacity)
        {
        }

        public CollectionListProvider(List<Collection> collections) : base(collections)
        {
        }

        public void UpdateCollections(List<Collection> collections)
        {
            Clear();
            foreach (var collection in collections)
            {
                Add(collection);
            }
            NotifyChanged();
        }
    }
}
