/*
 * List data source of UserNotifcation items with lookup and removal by the other user's id.
 */
using System.Collections.Generic;
using static TaldaRio.UI.UITypes;

namespace TaldaRio.Model.Friend
{
    public class UserNotifcationListProvider : ListDataProvider<UserNotifcation>
    {
        public UserNotifcationListProvider(int capacity = 0)
            : base(capacity)
        {
        }

        public UserNotifcationListProvider(List<UserNotifcation> users)
            : base(users)
        {
        }

        public bool ContainsId(long id)
        {
            // Searches the list that GetListData returns for the Pair (0, 0) argument. Each
            // entry's User must be set.
            return GetListData(new Pair<int, int>(0, 0)).Exists(i => i.User.Id == id);
        }

        /// <summary>
        /// Removes every entry for the id. NotifyChanged runs only when something was removed and
        /// notify is true.
        /// </summary>
        public bool RemoveWithId(long id, bool notify = true)
        {
            if (RemoveAll(user => (user.User.Id == id)))
            {
                if (notify)
                    NotifyChanged();
            }

            return false;
        }

    }
}
