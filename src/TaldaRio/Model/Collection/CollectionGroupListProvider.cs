/*
 * List data source for collection groups. UpdateCollectionGroups clears the current entries, adds
 * each given group in order, and calls NotifyChanged once after the loop.
 */
using static TaldaRio.UI.UITypes;
using System.Collections.Generic;

namespace TaldaRio.Model.Collection
{
    public class CollectionGroupListProvider: ListDataProvider<CollectionsGroup>
    {
        public CollectionGroupListProvider(int capacity = 0) : base(capacity)
        {
        }

        public CollectionGroupListProvider(List<CollectionsGroup> collections) : base(collections)
        {
        }

        public void UpdateCollectionGroups(List<CollectionsGroup> groups)
        {
            Clear();
            foreach (var group in groups)
            {
                Add(group);
            }
            NotifyChanged();
        }
    }
}
