/*
 * List data source of FriendExtract items that adds removal of every entry for a given friend id.
 */
using System.Collections.Generic;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Friend
{
    public class FriendListProvider : ListDataProvider<FriendExtract>
    {
        public FriendListProvider(int capacity = 0)
            : base(capacity)
        {

        }

        public FriendListProvider(List<FriendExtract> friends)
            : base(friends)
        {

        }

        /// <summary>
        /// Matches on Relationship.Friend.Id, so each entry needs both set. NotifyChanged runs only
        /// when something was removed and notify is true.
        /// </summary>
        public bool RemoveWithId(long id, bool notify = true)
        {
            if (RemoveAll(user => (user.Relationship.Friend.Id == id)))
            {
                if (notify)
                    NotifyChanged();
            }
            return false;
        }
    }
}
