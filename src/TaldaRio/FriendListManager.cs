/*
 * Keeps the client's copies of the player's friends, matches, blocked users and friend requests,
 * and keeps them in step with the friends and match web APIs and with server pushes. Request
 * methods start API calls, and their success callbacks are the Parse methods, which rebuild the
 * list providers, sort friends with the shared comparer, call NotifyChanged and raise the
 * notification delegates. Static actions such as delete, favourite, accept and reject send their
 * API call and edit the local lists at once, while block and unblock edit them only in the success
 * callback. Gift flags depend on two responses, the friend list and the gift status, and
 * StartMultigate sets up a gate that applies the flags after both have arrived. Init creates the
 * friend list widget, and RegisterServerCommands hooks the request and accept pushes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Extensions;
using TaldaRio.Model.Friend;
using TaldaRio.Model.Match;
using TaldaRio.UI.Friends;
using TaldaRio.Jobs;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Persistent singleton: most static members below reach state through
    /// FriendListManager.Instance, so they need the instance to exist.
    /// </summary>
    public class FriendListManager : PersistentSingleton<FriendListManager, ShowInHierarchy>
    {
        public delegate void OnSendGift();
        /// <summary>
        /// Every call in this class raises this delegate with the default -1, so listeners get no
        /// user id from it.
        /// </summary>
        public delegate void OnUserNotificationChange(long id = -1);
        /// <summary>
        /// Raised from both block and unblock success callbacks with the affected user's id.
        /// </summary>
        public delegate void OnUserBlockHandled(long id = -1);

        public FriendListProvider FriendList = new FriendListProvider();
        public GameListProvider MatchList = new GameListProvider();
        /// <summary>
        /// Ids of users who were sent a gift. GetSentGift replaces this list, and AddSentToUsers
        /// appends to it without checking for duplicates.
        /// </summary>
        public List<long> SentToUsers = new List<long>();
        /// <summary>
        /// Filled only by GetSentGift, which clears it first.
        /// </summary>
        public List<long> ReceivedFromUsers = new List<long>();

        public UserNotifcationListProvider BlockedList = new UserNotifcationListProvider();
        public UserNotifcationListProvider SentRequestList = new UserNotifcationListProvider();
        public UserNotifcationListProvider ReceivedRequestList = new UserNotifcationListProvider();

        /// <summary>
        /// Static and shared by every sort in this class. setPerGameComparer replaces it, and no
        /// method here sets it back to PreferedSort.
        /// </summary>
        static IComparer<FriendExtract> CurrentComparer = FriendExtract.PreferedSort();

        public const int CONTAINER_ODER_FRIEND_BASE = 0;
        public const int CONTAINER_ODER_FRIEND_LIST = 1;
        public const int CONTAINER_ODER_FRIEND_LIST_MENU = 2;

        /// <summary>
        /// Daily gift limits copied from the last GiftsInfo response. They stay 0 until GetSentGift
        /// succeeds.
        /// </summary>
        int maxDailyGiftsSent;
        int maxDailyGiftsReceived;
        /// <summary>
        /// Null until StartMultigate runs, so the Knock calls in ParseListOfFriends and GetSentGift
        /// do nothing before then.
        /// </summary>
        MultiGate preloadGiftStatus;

        public OnSendGift OnGiftSent;
        public OnUserNotificationChange OnNotificationChange;
        public OnUserBlockHandled OnBlockHandled;

        /// <summary>
        /// Taken from the server's "totalAmount" by both request parsers, so it can differ from the
        /// number of items held in ReceivedRequestList.
        /// </summary>
        public int ReceivedNotificationsCount;
        public WidgetFriendList WidgetFriendList;
        /// <summary>
        /// Set after the first blocked list is parsed; nothing in this class clears it.
        /// </summary>
        public bool BlockedListInitiated;

        public static string PLACEHOLDER_NAME
        {
            get
            {
                return Locales.GetInstance().Get("Generic.Player");
            }
        }

        public void Init()
        {
            // WidgetFriendList stays null if the prefab can't be loaded, and the null check skips
            // widget setup in that case.
            WidgetFriendList = InstantiateFriendList(transform, Vector3.zero);
            if (WidgetFriendList != null) 
            {
                WidgetFriendList.Init(this);
            }
        }

        WidgetFriendList InstantiateFriendList(Transform parent, Vector3 newPos)
        {
            // Returns null if the prefab resource is missing. The GetComponent at the end also
            // gives null if the prefab has no WidgetFriendList component.
            Object obj = Redirector.LoadResource("Prefabs/Widgets/Friends/WidgetFriendList");
            if (obj == null)
            {
                return null;
            }
            GameObject objObject = (GameObject)Object.Instantiate(obj);
            if (objObject != null)
            {
                objObject.transform.parent = parent;
                // The local scale is copied from the parent's local scale rather than reset to
                // one.
                objObject.transform.localScale = parent.localScale;
                objObject.transform.localPosition = newPos;
                objObject.name = "WidgetFriendList";
                return objObject.GetComponent<WidgetFriendList>();
            }
            return null;
        }

        public override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            GameClient client = GameClient.Instance;
            if (client != null)
            {
                // This listener is unregistered before the two extension handlers are subscribed,
                // so calling this again subscribes from a clean start.
                client.UnregisterServerListener(this);
                client.SubscribeToServerExtension(this, "friend.request", OnReveivedFriendRequest);
                client.SubscribeToServerExtension(this, "friend.accept", OnReveivedFriendRequestAccepted);
            }
        }

        void OnReveivedFriendRequest(ISFSObject obj)
        {
            // The push payload is ignored, and the full request list is fetched again instead.
            RequestFriendRequests();
        }

        void OnReveivedFriendRequestAccepted(ISFSObject obj)
        {
            // Reads "idUser" with -1 as the fallback, so a push without that key changes nothing.
            long id = obj.GetLong("idUser", -1L);
            if (id != -1)
            {
                // Fetches the new friend's full record, which ParseFriendInfo merges into
                // FriendList. The user is then dropped from the sent requests, because the request
                // has now been accepted.
                RequestFriendInfo(id, false);
                FriendListManager.Instance.SentRequestList.RemoveWithId(id);
            }
        }

        public void RequestFriendRequests(int start = 0, int max = -1)
        {
            FriendsApiRequests.GetListOfRequests(ParseListOfFriendRequests,
                e => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Get list of FriendRequests didn't success: {0}", e)), start, max);
        }

        public void RequestFriendRequestsCount()
        {
            // Same endpoint as RequestFriendRequests, but the response goes to
            // ParseCountOfFriendRequests, which reads only "totalAmount".
            FriendsApiRequests.GetListOfRequests(ParseCountOfFriendRequests,
                e => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Get count of FriendRequests didn't success: {0}", e)), -1, 0, 0);
        }

        public void RequestFriendRequestsLater(float delay, int start = 0, int max = -1)
        {
            // Runs the request after delay seconds through WaitForSecondAndExec on this component.
            // The arguments are captured in the lambda, so they keep their values.
            this.WaitForSecondAndExec(delay, p => RequestFriendRequests(start, max));
        }

        public void RequestFriendList(int start = 0, int max = -1)
        {
            // Two separate calls are started: the request count and the friend list. Their
            // responses may arrive in either order.
            RequestFriendRequestsCount();
            FriendsApiRequests.GetListOfFriends(ParseListOfFriends,
                e => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Get list of friends didn't success: {0}", e)), start, max);
        }

        public void RequestFriendListLater(float delay, int start = 0, int max = -1)
        {
            this.WaitForSecondAndExec(delay, p => RequestFriendList(start, max));
        }

        public void RequestMatchList(int start = 0, int max = -1)
        {
            MatchApiRequests.GetListOfMatches(
               ParseListOfMatches,
               e => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Get list of matches didn't success: {0}", e)),
               start,
               max);
        }

        public void RequestMatchListLater(float delay, int start = 0, int max = -1)
        {
            this.WaitForSecondAndExec(delay, p => RequestMatchList(start, max));
        }

        public void RequestBlockedList(int start = 0, int max = -1)
        {
            FriendsApiRequests.GetListOfFriendsBanned(ParseListOfBanned,
                e => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Get list of banned didn't success: {0}", e)), start, max);
        }

        public void RequestBlockedListLater(float delay, int start = 0, int max = -1)
        {
            this.WaitForSecondAndExec(delay, p => RequestBlockedList(start, max));
        }

        public void InitFriendList()
        {
            // Refreshes friends, the request count through RequestFriendList, and the blocked
            // list, as three independent API calls.
            RequestFriendList();
            RequestBlockedList();
        }

        public void RequestFriendInfo(long id, bool online)
        {
            FriendsApiRequests.GetFriendInfo(
               (string s) => { ParseFriendInfo(s, online); },
               e => PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Get info of friend[{0}] didn't success: {1}", id, e)), id);
        }

        public void RequestFriendInfoLater(float delay, long id, bool online)
        {
            this.WaitForSecondAndExec(delay, p => RequestFriendInfo(id, online));
        }

        void ParseListOfFriends(string text)
        {
            try
            {
                // An empty response, or no GameController, leaves the current list untouched, and
                // the gate is not knocked.
                if (!string.IsNullOrEmpty(text) && GameController.Instance != null)
                {
                    PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Parsing received List of friends."));

                    Hashtable hashtable = text.FromJSONString();

                    ArrayList valuelist = hashtable.GetList("values", new ArrayList());

                    List<FriendExtract> friendList = FriendExtract.CreateFromArray(valuelist);

                    // The whole list is replaced, not merged: clear, add, sort with
                    // CurrentComparer, then notify listeners once.
                    FriendList.Clear();
                    FriendList.AddRange(friendList);
                    FriendList.Sort(CurrentComparer);
                    FriendList.NotifyChanged();

                    Scene currentScene = GameController.GetCurrentScene();
                    if (currentScene != null)
                    {
                        currentScene.OnReceivedNewListFriends(FriendList.GetListData());
                    }
                    if (preloadGiftStatus != null)
                    {
                        // One of the two knocks that StartMultigate's gate waits for. The other
                        // comes from GetSentGift.
                        preloadGiftStatus.Knock();
                    }
                }
            }
            catch (System.Exception error)
            {
                // Any parse error is logged here and swallowed, so the API callback never sees it.
                PSLog.F(CommonLogCategories.Friends, true, error)(PSLog.Format("ParseListOfFriend crashed with text: {0}, e: {1}", text, error));
            }
        }

        void ParseListOfMatches(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Parsing received List of matches."));
            try
            {
                Hashtable hashtable = text.FromJSONString();
                ArrayList valuelist = hashtable.GetList("values", new ArrayList());

                MatchList.Clear();
                MatchList.AddRange(Game.CreateFromArray(valuelist));
                MatchList.NotifyChanged();
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("Failed to ParseListOfMatches with: {0}", text);
                throw new System.Exception(string.Format("Failed to ParseListOfMatches with: {0}", text), e);
            }
        }

        void ParseListOfBanned(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Parsing received List of banned."));

            // There is no try block here. If "values" is missing, GetList returns an empty list,
            // so BlockedList ends up cleared.
            Hashtable hashtable = text.FromJSONString();

            ArrayList valuelist = hashtable.GetList("values", new ArrayList());

            BlockedList.Clear();
            BlockedList.AddRange(UserNotifcation.CreateFromArray(valuelist));
            BlockedList.NotifyChanged();
            BlockedListInitiated = true;

            onNotificationChanged();
        }

        void ParseListOfFriendRequests(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Parsing received List of UserFriendRequest."));

            Hashtable hashtable = text.FromJSONString();

            ArrayList valuelist = hashtable.GetList("values", new ArrayList());

            // Every notification is sorted into one of the two lists by IsSent. For example, three
            // items with two marked sent give SentRequestList 2 entries and ReceivedRequestList 1.
            List<UserNotifcation> notifList = UserNotifcation.CreateFromArray(valuelist);

            ReceivedNotificationsCount = hashtable.Get<int>("totalAmount");
            // Both lists are cleared before the loop, so a response fully replaces the sent and
            // received requests.
            SentRequestList.Clear();
            ReceivedRequestList.Clear();

            for (int i = 0; i < notifList.Count; i++)
            {
                UserNotifcation notif = notifList[i];
                if (notif.IsSent)
                {
                    SentRequestList.Add(notif);
                }
                else
                {
                    ReceivedRequestList.Add(notif);
                }
            }

            ReceivedRequestList.NotifyChanged();
            SentRequestList.NotifyChanged();

            onNotificationChanged();
        }

        /// <summary>
        /// Static wrappers that null-check the instance's delegate, so callers can raise events
        /// without their own checks.
        /// </summary>
        public static void onNotificationChanged(long id = -1)
        {
            if (FriendListManager.Instance.OnNotificationChange != null)
            {
                FriendListManager.Instance.OnNotificationChange(id);
            }
        }
        public static void onBlockHandled(long id = -1)
        {
            if (FriendListManager.Instance.OnBlockHandled != null)
            {
                FriendListManager.Instance.OnBlockHandled(id);
            }
        }

        void ParseCountOfFriendRequests(string text)
        {
            PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Parsing received Count of UserFriendRequest."));

            Hashtable hashtable = text.FromJSONString();
            ReceivedNotificationsCount = hashtable.Get<int>("totalAmount");

            // The Unity object test also fails for a destroyed widget, so the badge is refreshed
            // only while the widget is alive.
            if (FriendListManager.Instance.WidgetFriendList)
            {
                WidgetFriendList.ContentNotifications.UpdateNotificationCount();
            }
        }

        void ParseFriendInfo(string text, bool online)
        {
            Hashtable hashtable = text.FromJSONString();
            FriendExtract friend = new FriendExtract(hashtable);
            // A record whose friend Id is -1 isn't merged into FriendList. The gift and
            // notification steps below still run.
            if (friend.Relationship.Friend.Id != -1)
            {
                UpdateFriendList(friend);
            }

            // The record is a new FriendExtract, so its gift flag is set again from SentToUsers
            // after UpdateFriendList has swapped it in.
            bool isSentFriend = SentToUsers.Exists(x => x == friend.Relationship.Friend.Id);
            if (isSentFriend)
            {
                UpdateFriendGiftSent(friend.Relationship.Friend.Id);
            }

            onNotificationChanged();
        }

        void UpdateFriendList(FriendExtract updateFriend)
        {
            bool found = false;

            // Replaces the first entry with the same friend Id in place and marks it dirty, or
            // appends the record if no entry matches. The list is then sorted again with
            // CurrentComparer.
            for (int index = 0; index < FriendList.Count(); index++)
            {
                FriendExtract friend = FriendList[index];
                if (friend.Relationship.Friend.Id == updateFriend.Relationship.Friend.Id)
                {
                    FriendList[index] = updateFriend;
                    FriendList[index].SetDirty(true);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                FriendList.Add(updateFriend);
            }

            FriendList.Sort(CurrentComparer);

            if (FriendListManager.Instance.WidgetFriendList)
            {
                // FriendListDirty records whether the menu was open during this update.
                // NotifyChanged below runs in either case.
                if (!WidgetFriendList.IsMenuActive)
                {
                    FriendList.NotifyChanged();
                    WidgetFriendList.FriendListDirty = false;
                }
                else
                {
                    WidgetFriendList.FriendListDirty = true;
                }
            }
            FriendList.NotifyChanged();

            GameController.GetCurrentScene().Map(currentScene =>
            {
                // A non-null Server is treated as the friend being online. Either way the scene
                // then gets the whole updated list.
                if (updateFriend.Server != null)
                {
                    currentScene.OnReceivedNewFriend(updateFriend);
                }
                else
                {
                    currentScene.OnFriendOffline(updateFriend);
                }
                currentScene.OnReceivedNewListFriends(FriendList.GetListData());
            });
        }

        protected override void OnTravelToSceneStarted(string prevScene, string newScene)
        {
            base.OnTravelToSceneStarted(prevScene, newScene);

            if (FriendListManager.Instance.WidgetFriendList)
            {
                // Hides the friend widget whenever a scene change starts.
                FriendListManager.Instance.WidgetFriendList.HideWidget(true);
            }
        }

        //DELETE a friend 
        public static void DeleteFriend(long friendId)
        {
            // The API call is asynchronous, but the friend is removed locally right away. A
            // failure is only logged, so the local list stays without the friend until the next
            // RequestFriendList.
            FriendsApiRequests.DeleteFriend(
                (s) => { Debug.Log(string.Format("Removed friend {0}", s)); },
                (e) => { Debug.LogWarning(string.Format("Couldn't remove friend! {0}", e)); }, friendId);

            FriendListManager.Instance.FriendList.RemoveWithId(friendId);
            if (FriendListManager.Instance.WidgetFriendList)
            {
                // Shows the friends label state when the widget's friend content holds fewer than
                // one entry.
                FriendListManager.Instance.WidgetFriendList.SetActiveFriendsLabel(FriendListManager.Instance.WidgetFriendList.ContentFriendList.Count < 1);
            }

            onNotificationChanged();
        }
        //PUT Favourite a friend
        public static void ChangeFriendFavourite(long friendId, bool newValue)
        {
            // Sends the change and applies it locally without waiting for the reply, then sorts
            // again, so favourite order takes effect at once.
            FriendsApiRequests.PutFriendFavourite(
                (s) => { Debug.Log(string.Format("Favourite friend state changed {0}", s)); },
                (e) => { Debug.LogWarning(string.Format("Couldn't favourite friend! {0}", e)); }, friendId, newValue);

            FriendListManager.Instance.LocalFavoriteFriend(friendId, newValue);
            FriendListManager.Instance.FriendList.Sort(CurrentComparer);
            FriendListManager.Instance.FriendList.NotifyChanged();
        }
        /// <summary>
        /// Same as ChangeFriendFavourite, but without sorting, so the friend keeps its position
        /// until the next sort.
        /// </summary>
        public static void ChangeFriendFavouriteUnsorted(long friendId, bool newValue)
        {
            FriendsApiRequests.PutFriendFavourite(
                (s) => { Debug.Log(string.Format("Favourite friend state changed {0}", s)); },
                (e) => { Debug.LogWarning(string.Format("Couldn't favourite friend! {0}", e)); }, friendId, newValue);

            FriendListManager.Instance.LocalFavoriteFriend(friendId, newValue);
            FriendListManager.Instance.FriendList.NotifyChanged();
        }

        /// <summary>
        /// Changes only the first matching entry. An unknown id does nothing.
        /// </summary>
        public void LocalFavoriteFriend(long id, bool newValue)
        {
            for (int index = 0; index < FriendList.Count(); index++)
            {
                FriendExtract friend = FriendList[index];
                if (friend.Relationship.Friend.Id == id)
                {
                    friend.SetFavorite(newValue);
                    break;
                }
            }
        }

        //Accept or reject the request received from user
        public static void HandleFriendRequest(long friendId, bool accept)
        {
            // The request leaves ReceivedRequestList immediately, whatever the server replies. A
            // failure logs and shows the request-cancelled popup.
            FriendsApiRequests.PutFriendRequestAction((t) =>
            {
                PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Friend with ID {0} {1}", friendId, accept ? "accepted" : "rejected"));
            },
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle friend request {0}", e));
                    PopupRequestError();
                }, friendId, accept);

            FriendListManager.Instance.ReceivedRequestList.RemoveWithId(friendId);
            onNotificationChanged();
        }

        public static void AcceptFriendRequest(long friendId)
        {
            HandleFriendRequest(friendId, true);
            // After accepting, the new friend's record is fetched one second later, and
            // ParseFriendInfo adds it to FriendList.
            FriendListManager.Instance.RequestFriendInfoLater(1f, friendId, false);
        }

        public static void RejectFriendRequest(long friendId)
        {
            HandleFriendRequest(friendId, false);
        }

        //send a friend request to any user
        public static void SendFriendRequest(long friendId)
        {
            // On success the request list is fetched again, so the new entry shows up in
            // SentRequestList. Any failure shows the friends-limit popup, whatever the error text.
            FriendsApiRequests.PostFriendRequest((t) =>
            {
                PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Sent friend request to ID {0}", friendId));
                FriendListManager.Instance.RequestFriendRequests();
            },
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to send friend request {0}", e));
                    PopUpLimitFriends();
                }, friendId);
        }

        public static void DeleteFriendRequest(long friendId)
        {
            FriendsApiRequests.DeleteFriendRequest((t) =>
            {
                PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Friend with ID {0} deleted", friendId));
            },
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle friend deletion {0}", e));
                }, friendId);

            // Withdraws a sent request and drops it locally at once, without waiting for the
            // server.
            FriendListManager.Instance.SentRequestList.RemoveWithId(friendId);
            onNotificationChanged();
        }

        public static void HandleBlockFriend(long friendId, bool block)
        {
            if (block)
            {
                // For blocking, local changes happen only in the success callback. The user is
                // removed from all four lists, and the blocked list is fetched again after one
                // second so it reflects the server.
                FriendsApiRequests.PostFriendBan((t) =>
                {
                    PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Friend with ID {0} blocked", friendId));
                    FriendListManager.Instance.BlockedList.RemoveWithId(friendId);
                    FriendListManager.Instance.SentRequestList.RemoveWithId(friendId);
                    FriendListManager.Instance.ReceivedRequestList.RemoveWithId(friendId);
                    FriendListManager.Instance.FriendList.RemoveWithId(friendId);
                    FriendListManager.Instance.RequestBlockedListLater(1);
                    onBlockHandled(friendId);
                },
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle friend block {0}", e));
                    // Only a server error that contains FRIENDS_MAX_BANNED, in any letter case,
                    // shows the max-block message. Other errors are only logged.
                    if(e.ContainsIgnoreCase("FRIENDS_MAX_BANNED"))
                    {
                        GameController.GetCurrentScene().Map(scene => 
                        {
                            scene.ShowMessage(Locales.Instance.Get("Friends.MaxBlock"));
                        });
                    }

                }, friendId);
            }
            else
            {
                FriendsApiRequests.DeleteFriendBan((t) =>
                {
                    PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Friend with ID {0} unblocked", friendId));
                    // After unblocking, the user's record, the requests and the blocked list are
                    // each fetched again after one second. The record is added to FriendList only
                    // if its friend Id isn't -1.
                    FriendListManager.Instance.RequestFriendInfoLater(1f, friendId, false);
                    FriendListManager.Instance.RequestFriendRequestsLater(1);
                    FriendListManager.Instance.RequestBlockedListLater(1);
                    onBlockHandled(friendId);
                },
                (e) =>
                {
                    PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle friend block {0}", e));
                }, friendId);
            }
        }

        public static void BlockFriend(long friendId)
        {
            HandleBlockFriend(friendId, true);
        }

        public static void UnblockFriend(long friendId)
        {
            HandleBlockFriend(friendId, false);
        }

        static void PopUpLimitFriends()
        {
            // The localized message is looked up first, then shown on the current scene through
            // Map.
            string message = Locales.GetInstance().Get("PopupError.FriendsLimit");

            GameController.GetCurrentScene().Map(currentScene =>
            {
                currentScene.ShowErrorMessage(message, PopupError.FeedbackType.Error);
            });
        }

        static void PopupRequestError()
        {
            string message = Locales.GetInstance().Get("PopupError.FriendRequestCancelled");

            GameController.GetCurrentScene().Map(currentScene =>
            {
                currentScene.ShowErrorMessage(message, PopupError.FeedbackType.Error);
            });
        }

        public void PostFriendLink(System.Action<string> onSuccess)
        {
            FriendsApiRequests.PostFriendLink((string data) =>
            {
                Hashtable hashtable = data.FromJSONString();
                // Reads "url" from the response and passes it to onSuccess. On failure onSuccess
                // is not called, and the error is only logged.
                string url = hashtable.GetString("url");
                onSuccess.SafeInvoke(url);
            },
            (e) =>
            {
                PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle post friend link {0}", e));
            });
        }

        public void PutFriendLink(string uuid, System.Action onSuccess, System.Action onError)
        {
            FriendsApiRequests.PutFriendLink((string data) =>
            {
                // The caller's success callback runs before the log line. On error, onError runs
                // before the warning.
                onSuccess.SafeInvoke();
                PSLog.L(CommonLogCategories.Friends, true)(PSLog.Format("Friend link put", data));
            },
            (e) =>
            {
                onError.SafeInvoke();
                PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle put friend link {0}", e));
            }, uuid);
        }

        public void GetSentGift(System.Action<GiftsInfo> onSuccess = null)
        {
            FriendsApiRequests.GetSentGift((Hashtable data) =>
            {
                // Both gift id lists are cleared and refilled from the response, and the daily
                // limits are taken from it too, before the caller's callback runs.
                SentToUsers.Clear();
                ReceivedFromUsers.Clear();
                GiftsInfo info = GiftsInfo.CreateOrNull(data);
                SentToUsers.AddRange(info.SentToUsers);
                maxDailyGiftsSent = info.MaxDailyGiftsSent;
                maxDailyGiftsReceived = info.MaxDailyGiftsCollect;
                ReceivedFromUsers.AddRange(info.ReceivedFromUsers);
                onSuccess.SafeInvoke(info);

                if (preloadGiftStatus != null)
                {
                    // Second knock for the gift preload gate; see StartMultigate.
                    preloadGiftStatus.Knock();
                }
            },
            (e) =>
            {
                PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle get sent gifts {0}", e));
            });
        }

        public void PostSendGift(System.Action onSuccess, long[] friendIds)
        {
            FriendsApiRequests.PostSendGift(() =>
            {
                // Ids are recorded as sent only after the server confirms. Each AddSentToUsers
                // call also sets the flag and notifies FriendList.
                foreach (long id in friendIds)
                {
                    AddSentToUsers(id);
                }
                if (FriendListManager.Instance.OnGiftSent != null)
                {
                    // OnGiftSent listeners run before the caller's onSuccess.
                    FriendListManager.Instance.OnGiftSent();
                }
                onSuccess.SafeInvoke();
            },
            (e) =>
            {
                PSLog.W(CommonLogCategories.Friends, true)(PSLog.Format("Failed to handle send gift {0}", e));
            }, friendIds);
        }

        public void AddSentsToUsers()
        {
            // Sets the gift flag again for every stored id, then notifies once. Used by the
            // preload gate after a fresh friend list may have reset the flags.
            foreach (var id in SentToUsers)
            {
                UpdateFriendGiftSent(id);
            }
            FriendList.NotifyChanged();
        }

        public void AddSentToUsers(long id)
        {
            // Appends even if the id is already present, so one id can appear more than once.
            SentToUsers.Add(id);
            UpdateFriendGiftSent(id);
            FriendList.NotifyChanged();
        }

        void UpdateFriendGiftSent(long id)
        {
            // Only the first friend with this id gets the flag. A friend not in the list is
            // skipped without error.
            FriendExtract extract = FriendList.GetListData().Find(x => x.Relationship.Friend.Id == id);
            if (extract != null)
            {
                extract.SetGiftSent(true);
            }
            // Every friend is marked dirty, not only the matched one, so all rows can refresh on
            // the next notify.
            foreach (FriendExtract friend in FriendList.GetListData())
            {
                friend.SetDirty(true);
            }
        }

        public int GetMaxSentToUsers()
        {
            return maxDailyGiftsSent;
        }

        public int GetMaxReceivedFromUsers()
        {
            return maxDailyGiftsReceived;
        }

        public void setPerGameComparer()
        {
            // Only later sorts use the new comparer. The current FriendList order stays as it is
            // until the next sort.
            CurrentComparer = FriendExtract.PerGameSort();
        }

        public void StartMultigate()
        {
            // The gate is built with a count of 2 and two knock sites: ParseListOfFriends and
            // GetSentGift. For example, if the friend list arrives first and the gift status
            // second, AddSentsToUsers runs after the second knock, once both responses are in.
            preloadGiftStatus = new MultiGate(2, () =>
                {
                    AddSentsToUsers();
                }, null);
        }
    }
}
