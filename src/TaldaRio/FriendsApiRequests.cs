/*
 * Wraps the friends, friend-request, ban, link and daily-gift REST endpoints as static calls that
 * return through callbacks. Each method builds a path, often ending in a numeric friend id or in
 * the game name and platform label from ProjectSettings. It may also build a query or body
 * dictionary of string values, then hands both to RESTClient with a callback. Most callbacks pass
 * the response to RESTClient.LegacyResponse to pick between onSuccess and onError, while
 * PutFriendRequestAction reads the response itself. The class holds no fields, so nothing carries
 * over between calls.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.REST;
using UnityEngine.Networking;

namespace TaldaRio
{
    public static class FriendsApiRequests
    {
        /// <summary>
        /// GetListOfFriends sends values other than All as the "type" query value through Name();
        /// All leaves the filter out of the query.
        /// </summary>
        public enum FriendListType
        {
            All,
            Online
        }

        /// <summary>
        /// GetListOfRequests uses this the same way: All adds no "type" parameter, and Send or
        /// Received is passed through Name().
        /// </summary>
        public enum FriendRequestType
        {
            All,
            Send,
            Received
        }

        #region FRIENDS
        /// <summary>
        /// Paging values are sent only when positive, so the defaults start = 0 and max = -1 send
        /// neither, and max = 0 is dropped too. For example, start 20 and max 10 add "start" = "20"
        /// and "max" = "10" next to the type and game id.
        /// </summary>
        public static void GetListOfFriends(Action<string> onSuccess, Action<string> onError, int start = 0, int max = -1, FriendListType type = FriendListType.All)
        {
            Dictionary<string, object> queryParams = new Dictionary<string, object>();

            if (start > 0)
            {
                queryParams.Add("start", start.ToString());
            }

            if (max > 0)
            {
                queryParams.Add("max", max.ToString());
            }

            if (type != FriendListType.All)
            {
                var enumValue = type.Name();
                queryParams.Add("type", enumValue);
            }

            // idVideoGame is added on every call and is read from GameClient.Instance when the
            // request is built.
            queryParams.Add("idVideoGame", GameClient.Instance.IdVideoGame.ToString());
            RESTClient.Get("/user/friend", queryParams, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }
        /// <summary>
        /// For idFriend 42 the path is "/user/friend/42". The same idVideoGame query as the list
        /// call is attached.
        /// </summary>
        public static void GetFriendInfo(Action<string> onSuccess, Action<string> onError, long idFriend)
        {
            var url = string.Format("/user/friend/{0}", idFriend);
            Dictionary<string, object> queryParams = new Dictionary<string, object>();
            queryParams.Add("idVideoGame", GameClient.Instance.IdVideoGame.ToString());

            RESTClient.Get(url, queryParams, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        /// <summary>
        /// Shares the /user/friend/{id} path with GetFriendInfo and DeleteFriend, and the HTTP verb
        /// selects the operation. The flag goes in the body as lowercase text: true.ToString() is
        /// "True", which is lowered to "true".
        /// </summary>
        public static void PutFriendFavourite(Action<string> onSuccess, Action<string> onError, long idFriend, bool favourite)
        {
            var data = new Dictionary<string, object>
            {
                {"favourite", favourite.ToString().ToLowerInvariant()}
            };

            var url = string.Format("/user/friend/{0}", idFriend);
            RESTClient.Put(url, data, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        /// <summary>
        /// DELETE on the per-friend path, with no query or body.
        /// </summary>
        public static void DeleteFriend(Action<string> onSuccess, Action<string> onError, long idFriend)
        {
            var url = string.Format("/user/friend/{0}", idFriend);
            RESTClient.Delete(url, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }
        #endregion

        #region FRIEND_REQUEST
        /// <summary>
        /// Unlike GetListOfFriends, max and page are sent whenever they are zero or more, so max =
        /// 0 goes out as "0". The defaults of -1 leave both out, and start still has to be
        /// positive. No idVideoGame is added here.
        /// </summary>
        public static void GetListOfRequests(Action<string> onSuccess, Action<string> onError, int start = 0, int max = -1, int page = -1, FriendRequestType type = FriendRequestType.All)
        {
            Dictionary<string, object> queryParams = new Dictionary<string, object>();
            if (start > 0)
            {
                queryParams.Add("start", start.ToString());
            }
            if (max >= 0)
            {
                queryParams.Add("max", max.ToString());
            }
            if (page >= 0)
            {
                queryParams.Add("page", page.ToString());
            }
            if (type != FriendRequestType.All)
            {
                var enumValue = type.Name();
                queryParams.Add("type", enumValue);
            }

            RESTClient.Get("/user/friend/request", queryParams, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        /// <summary>
        /// Body-less POST to /user/friend/request/{id}. PutFriendRequestAction and
        /// DeleteFriendRequest use the same path with other verbs.
        /// </summary>
        public static void PostFriendRequest(Action<string> onSuccess, Action<string> onError, long idFriend)
        {
            var url = string.Format("/user/friend/request/{0}", idFriend);
            RESTClient.Post(url, null, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        /// <summary>
        /// Answers the request tied to idFriend. accept goes in the body as "true" or "false".
        /// </summary>
        public static void PutFriendRequestAction(Action<string> onSuccess, Action<string> onError, long idFriend, bool accept)
        {
            var url = string.Format("/user/friend/request/{0}", idFriend);
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"accept", accept.ToString().ToLowerInvariant()}
            };

            // Handles the response here instead of through LegacyResponse. When
            // StringUtils.IsValid accepts the error text, onError receives GetErrorType() rather
            // than a message; otherwise onSuccess gets the raw result string.
            RESTClient.Put(url, data, null, (RESTClientResponse response) =>
            {
                if (StringUtils.IsValid(response.GetError()))
                {
                    onError.SafeInvoke(response.GetErrorType());
                    return;
                }

                onSuccess.SafeInvoke(response.GetResultString());
            });
        }

        public static void DeleteFriendRequest(Action<string> onSuccess, Action<string> onError, long idFriend)
        {
            var url = string.Format("/user/friend/request/{0}", idFriend);
            RESTClient.Delete(url, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }
        #endregion

        #region FRIEND_BAN
        /// <summary>
        /// Paging follows GetListOfFriends: start and max are sent only when positive, and no game
        /// id is added.
        /// </summary>
        public static void GetListOfFriendsBanned(Action<string> onSuccess, Action<string> onError, int start = 0, int max = -1)
        {
            Dictionary<string, object> queryParams = new Dictionary<string, object>();

            if (start > 0)
            {
                queryParams.Add("start", start.ToString());
            }

            if (max > 0)
            {
                queryParams.Add("max", max.ToString());
            }

            RESTClient.Get("/user/friend/banned", queryParams, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }


        /// <summary>
        /// Body-less POST to /user/friend/banned/{id}. DeleteFriendBan removes the ban on the same
        /// path.
        /// </summary>
        public static void PostFriendBan(Action<string> onSuccess, Action<string> onError, long idFriend)
        {
            var url = string.Format("/user/friend/banned/{0}", idFriend);
            RESTClient.Post(url, null, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        public static void DeleteFriendBan(Action<string> onSuccess, Action<string> onError, long idFriend)
        {
            var url = string.Format("/user/friend/banned/{0}", idFriend);
            RESTClient.Delete(url, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }
        #endregion
        
        #region FRIEND_LINK

        /// <summary>
        /// POSTs to /user/friend/link/{gameName}/{platformLabel}, with both values read from
        /// ProjectSettings at call time. GetFriendLink uses only the game name, and PutFriendLink
        /// puts a caller-supplied uuid in that segment instead.
        /// </summary>
        public static void PostFriendLink(Action<string> onSuccess, Action<string> onError)
        {
            var url = string.Format("/user/friend/link/{0}/{1}", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            RESTClient.Post(url, null, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        public static void GetFriendLink(Action<string> onSuccess, Action<string> onError)
        {
            var url = string.Format("/user/friend/link/{0}", ProjectSettings.GetInstance().GameSettings.GameName);
            RESTClient.Get(url, null, null, (RESTClientResponse response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        public static void PutFriendLink(Action<string> onSuccess, Action<string> onError, string uuid)
        {
            var url = string.Format("/user/friend/link/{0}", uuid);
            RESTClient.Put(url, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }
        #endregion

        #region FRIEND_SENDGIFT
        
        /// <summary>
        /// onSuccess takes a Hashtable here, so LegacyResponse is called with a Hashtable callback.
        /// PostSendGift posts to the same dailyGifts URL.
        /// </summary>
        public static void GetSentGift(Action<System.Collections.Hashtable> onSuccess, Action<string> onError)
        {
            var url = string.Format("/game/gift/{0}/{1}/dailyGifts", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            RESTClient.Get(url, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        /// <summary>
        /// All ids are sent under the same "idFriends" key. If more than one id is sent,
        /// they are joined with commas. An empty array sends no ids.
        /// </summary>
        public static void PostSendGift(Action onSuccess, Action<string> onError, long[] idFriends)
        {
            var url = string.Format("/game/gift/{0}/{1}/dailyGifts", ProjectSettings.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            Dictionary<string, object> data = new Dictionary<string, object>();
            // A null idFriends throws in the foreach before any request is made. For idFriends {7,
            // 9}, 7 creates the key with "7", then 9 finds the key and appends to it, giving
            // "7,9".
            foreach (long idFriend in idFriends)
            {
                if (data.ContainsKey("idFriends"))
                {
                    data["idFriends"] = data["idFriends"] + "," + idFriend.ToString();
                }
                else
                {
                    data.Add("idFriends", idFriend.ToString());
                }
            }
            // onSuccess takes no argument, so no result body reaches the caller.
            RESTClient.Post(url, data, null, null, (response) =>
            {
                RESTClient.LegacyResponse(response, onSuccess, onError);
            });
        }

        #endregion

    }
}
