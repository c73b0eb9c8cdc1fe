/*
 * Provides static calls to the minigame REST endpoints. Every URL starts with "/game/minigame/",
 * then the game name from ProjectSettings and the platform label, then a minigame uid or a fixed
 * action name. Most calls wrap the caller's typed callback in a ResponseHandler and pass its
 * success and error handlers to RESTClient.LegacyResponse. GetExtrabonus instead builds its
 * wrapper itself and reports the response's success flag directly. BetBenefits pairs a bet amount
 * with its benefit list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio.REST.Minigames
{
    public class Api
    {
        public Api()
        {
        }

        /// <summary>
        /// Fetchs available minigames.
        /// </summary>
        ///<param name="Callback">Gets called when the request completed.</param>
        public static void ListAvailableMinigames(RestAPiCallback<ListMinigamesResponseWrapper> Callback)
        {
            // A null Callback returns before any URL is built or any request is sent.
            if (Callback == null)
            {
                return;
            }

            // The URL takes the form "/game/minigame/{game}/{platform}/list".
            string urlRequest = string.Format("/game/minigame/{0}/{1}/list", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            ResponseHandler<ListMinigamesResponseWrapper> handler = new ResponseHandler<ListMinigamesResponseWrapper>(Callback);
            RESTClient.Get(urlRequest, null, null, delegate(RESTClientResponse response)
            {
                RESTClient.LegacyResponse(response, handler.GetSuccessHandler(), handler.GetErrorHandler());
            });
        }

        /// <summary>
        /// Fetchs the minigame configuration for an specific minigame.
        /// </summary>
        ///<param name="minigameUid">Identifier of the minigame.</param>
        ///<param name="bet">Value of the bet. -1 if no bet.</param>
        ///<param name="Callback">Gets called when the request completed.</param>
        public static void GetMinigameConfig(string minigameUid, long bet, RestAPiCallback<ConfigMinigameResponseWrapper> Callback)
        {
            if (Callback == null)
            {
                return;
            }

            // Unlike the list call, this URL carries the minigame uid as a path segment before
            // "config".
            string urlRequest = string.Format("/game/minigame/{0}/{1}/{2}/config", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), minigameUid);
            // The bet goes into the URL through MiscExt.BuildURL, and only when not negative: -1
            // from the shorter overload adds nothing, while 0 still sends bet=0.
            if (bet >= 0)
            {
                Dictionary<string, object> nvpArgs = new Dictionary<string, object> { { "bet", bet.ToString() } };
                urlRequest = MiscExt.BuildURL(urlRequest, nvpArgs, false);
            }

            ResponseHandler<ConfigMinigameResponseWrapper> handler = new ResponseHandler<ConfigMinigameResponseWrapper>(Callback);
            RESTClient.Get(urlRequest, null, null, delegate(RESTClientResponse response)
            {
                RESTClient.LegacyResponse(response, handler.GetSuccessHandler(), handler.GetErrorHandler());
            });
        }

        /// <summary>
        /// Fetchs the minigame configuration for an specific minigame.
        /// </summary>
        ///<param name="minigameUid">Identifier of the minigame.</param>
        ///<param name="Callback">Gets called when the request completed.</param>
        public static void GetMinigameConfig(string minigameUid, RestAPiCallback<ConfigMinigameResponseWrapper> Callback)
        {
            // -1 signals that no bet is sent.
            GetMinigameConfig(minigameUid, -1, Callback);
        }

        /// <summary>
        /// Plays specific minigame.
        /// </summary>
        ///<param name="minigameUid">Identifier of the minigame.</param>
        ///<param name="bet">Value of the bet.</param>
        ///<param name="roomName">Name of the room associated with the game.</param>
        ///<param name="Callback">Gets called when the request completed.</param>
        public static void PlayMinigame(string minigameUid, long bet, int choice, RestAPiCallback<PlayMinigameResponseWrapper> Callback, string roomName = "")
        {
            string urlRequest = string.Format("/game/minigame/{0}/{1}/{2}/play", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), minigameUid);
            // The bet is always sent as a POST parameter string, unlike GetMinigameConfig, which
            // puts it in the URL.
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "bet", bet.ToString() } };
            // A choice of -1, which the shorter overload passes, leaves choice out; 0 and above
            // are sent.
            if (choice >= 0)
            {
                parameters.Add("choice", choice.ToString());
            }

            // The default empty roomName is left out; a null roomName throws
            // NullReferenceException at Equals.
            if (!roomName.Equals(string.Empty))
            {
                parameters.Add("roomName", roomName);
            }

            ResponseHandler<PlayMinigameResponseWrapper> handler = new ResponseHandler<PlayMinigameResponseWrapper>(Callback);
            RESTClient.Post(urlRequest, parameters, null, null, delegate(RESTClientResponse response)
            {
                RESTClient.LegacyResponse(response, handler.GetSuccessHandler(), handler.GetErrorHandler());
            });
        }

        /// <summary>
        /// Posts to the ticket URL with the ticket id as the last path segment; no bet or choice is
        /// sent.
        /// </summary>
        public static void PlayUsingTicket(int ticketId, RestAPiCallback<PlayMinigameResponseWrapper> Callback, string roomName="", string extraInfo="")
        {
            string urlRequest = string.Format("/game/minigame/{0}/{1}/ticket/{2}", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), ticketId);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (!roomName.Equals(string.Empty))
            {
                parameters.Add("roomName", roomName);
            }

            // "" and "{}" are both dropped, so extraInfo is sent only when it differs from those
            // two strings; "{ }" with a space is still sent.
            if(!extraInfo.Equals(string.Empty) && !extraInfo.Equals("{}"))
            {
                parameters.Add("extraInfo", extraInfo);
            }

            ResponseHandler<PlayMinigameResponseWrapper> handler = new ResponseHandler<PlayMinigameResponseWrapper>(Callback);
            RESTClient.Post(urlRequest, parameters, null, null, delegate(RESTClientResponse response)
            {
                RESTClient.LegacyResponse(response, handler.GetSuccessHandler(), handler.GetErrorHandler());
            });
        }

        /// <summary>
        /// Plays specific minigame.
        /// </summary>
        ///<param name="minigameUid">Identifier of the minigame.</param>
        ///<param name="bet">Value of the bet.</param>
        ///<param name="Callback">Gets called when the request completed.</param>
        public static void PlayMinigame(string minigameUid, long bet, RestAPiCallback<PlayMinigameResponseWrapper> Callback, string roomName = "")
        {
            // Forwards with choice -1, so no choice parameter is sent.
            PlayMinigame(minigameUid, bet, -1, Callback, roomName);
        }

        public static void GetMinigameRanking(string minigameUid, RestAPiCallback<GetMinigameRankingResponseWrapper> Callback)
        {
            if (Callback == null)
            {
                return;
            }

            // This call uses the same pattern as the list call, with the uid before "ranking".
            string urlRequest = string.Format("/game/minigame/{0}/{1}/{2}/ranking", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel(), minigameUid);
            ResponseHandler<GetMinigameRankingResponseWrapper> handler = new ResponseHandler<GetMinigameRankingResponseWrapper>(Callback);
            RESTClient.Get(urlRequest, null, null, delegate(RESTClientResponse response)
            {
                RESTClient.LegacyResponse(response, handler.GetSuccessHandler(), handler.GetErrorHandler());
            });
        }

        public	static void GetExtrabonus(RestAPiCallback<ExtrabonusResponseWrapper> Callback)
        {
            if (Callback == null)
            {
                return;
            }

            string urlRequest = string.Format("/game/minigame/{0}/{1}/extrabonus", BaseSettings<ProjectSettings>.GetInstance().GameSettings.GameName, ProjectSettings.GetPlatformLabel());
            // The response goes straight to Callback, with IsSuccess as the flag and a wrapper
            // built in every case.
            RESTClient.Get(urlRequest, null, null, delegate(RESTClientResponse response)
            {
                Hashtable responseHash = GesResponseHash(response);
                Callback(response.IsSuccess, new ExtrabonusResponseWrapper(responseHash));
            });
        }

        /// <summary>
        /// On failure the wrapper receives a new empty Hashtable instead of the response's data.
        /// </summary>
        private static Hashtable GesResponseHash(RESTClientResponse response)
        {
            Hashtable responseHash = new Hashtable();
            if (response.IsSuccess)
            {
                responseHash = response.GetResultHash();
            }

            return responseHash;
        }
    }

    /// <summary>
    /// Bet and benefits model.
    /// </summary>
    public class BetBenefits
    {
        /// <summary>
        /// The array is stored by reference, so later changes made through the caller's array also
        /// show here.
        /// </summary>
        public BetBenefits(long bet, BenefitWrapper[] benefits)
        {
            Bet = bet;
            Benefits = benefits;
        }

        public long Bet { get; private set; }

        public BenefitWrapper[] Benefits { get; private set; }

        public void SetBenefits(BenefitWrapper[] ben)
        {
            // Replaces the array reference; the array is not copied.
            Benefits = ben;
        }
    }
}
