/*
 * Keeps a live, filtered list of joinable matches for one room group. Init subscribes to the
 * group, and the server's subscribe confirmation triggers RetrieveValidMatchingsOrdered. That
 * method rebuilds the list from the group's rooms and schedules itself again every 5 seconds by
 * name through Invoke. Each frame, CheckForIdle watches for touch or mouse input; after 30 seconds
 * without any, it unsubscribes, stops the refresh loop and shows the AFK layout. The AFK layout's
 * refresh button resubscribes and restarts the cycle. Listed server errors force an immediate
 * refresh, and destruction unsubscribes.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaldaRio.MatchListing
{
    public class WidgetMatchListingContent : Node
    {
        public Spinner loadingSpinner;

        private string groupName = "game";
        
        public GameObject LayoutAfk;
        
        /// <summary>
        /// While true, refreshes are skipped and idle checks stop until HideAfkLayout clears it.
        /// </summary>
        private bool IsAfk;
        private float lastInteraction;
        
        /// <summary>
        /// This must match the method's name exactly, because Invoke and CancelInvoke look the
        /// method up by this string.
        /// </summary>
        private const string UpdateMatchListMethodName = "RetrieveValidMatchingsOrdered";

        private WidgetMatchListingList contentMatchListingList;
        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();
            SubscribeToServerEvent("roomGroupSubscribe", OnRoomGroupSubscribe);
            SubscribeToServerEvent("roomGroupUnsubscribe", OnRoomGroupUnsubscribe);
            SubscribeToServerEvent("error", OnReceivedError);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Init reads this component, so OnStart has to run before Init is called.
            contentMatchListingList = GetComponent<WidgetMatchListingList>();
            
            var node = LayoutAfk.GetOrAddComponent<Node>();
            node.GetChildButton("ButtonRefresh").OnTouched += _ =>
            {
                HideAfkLayout();
                gameClient.RequestSubscribeGroup(groupName);
            };
            // This also resets lastInteraction, so the 30-second idle timer counts from start-up
            // rather than from time zero.
            HideAfkLayout();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            CheckForIdle();
        }
        
        private void CheckForIdle()
        {
            if (IsAfk)
            {
                return;
            }
            
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                lastInteraction = Time.time;
            }

            // Example: if the last touch was at 100 s, then at 130.1 s the gap exceeds 30 and the
            // widget goes idle.
            if (Time.time - lastInteraction > 30f && !IsAfk)
            {
                IsAfk = true;
                gameClient.RequestUnsubscribeGroup(groupName);
                // Cancels the pending 5-second refresh, so the list stops polling while idle.
                CancelInvoke(UpdateMatchListMethodName);
                ShowAfkLayout();
            }
        }
        
        private void ShowAfkLayout()
        {
            LayoutAfk.SetActive(true);
            contentMatchListingList.HasInput = false;
        }

        private void HideAfkLayout()
        {
            IsAfk = false;
            LayoutAfk.SetActive(false);
            contentMatchListingList.HasInput = true;
            lastInteraction = Time.time;
        }

        public void Init(string groupName)
        {
            this.groupName = groupName;
            GameController.RegisterUpdateCallback(this, false, false);
            contentMatchListingList.InitializeElementTemplate();
            gameClient.RequestSubscribeGroup(this.groupName);
        }

        private void OnRoomGroupSubscribe(ServerCommand command)
        {
            var eventParams = command.SmartFoxEvent.Params;
            var subscribedGroupName = eventParams["groupId"] as string;
            // Confirmations for other groups are ignored, so only the group passed to Init
            // triggers a refresh.
            if (string.IsNullOrEmpty(subscribedGroupName) || subscribedGroupName != groupName)
            {
                return;
            }

            RetrieveValidMatchingsOrdered();
        }

        private void OnReceivedError(ServerCommand command)
        {
            var errorParams = command.SmartFoxEvent.Params["params"] as SFSObject;
            
            var idMessage = errorParams.GetInt("idMessage", -1);
            var messages = new[] { 8, 7, 6, 5 };
            if (messages.Contains(idMessage))
            {
                // Cancelling first keeps a single refresh scheduled, since the call below
                // schedules a new one.
                CancelInvoke(UpdateMatchListMethodName);
                RetrieveValidMatchingsOrdered();
            }
        }

        private void RetrieveValidMatchingsOrdered()
        {
            if (IsAfk)
            {
                return;
            }
            
            List<Room> subscribedGroupRooms = gameClient.GetSubscribedGroupRoomListByGroupName(groupName);
            
            var rooms = subscribedGroupRooms.Select(r => new MatchListing(r)).ToList();
            // Filtering happens before sorting and capping, so the 20-row limit counts only
            // listable rooms.
            rooms = rooms.FindAll(m => m.IsValidListing);

            var ordered = rooms.OrderByDescending(m => m.Bet).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                // Marks even positions, so row 0 takes the first background colour, row 1 the
                // second, and so on alternately down the list.
                ordered[i].IsPairListing = i % 2 == 0;
            }

            winnersList.Clear();
            // Keeps at most the 20 highest bets. Mathf.Min keeps GetRange within bounds when fewer
            // rooms exist; for example, 7 rooms give GetRange(0, 7).
            winnersList.AddRange(ordered.GetRange(0, Mathf.Min(ordered.Count, 20)));
            
            loadingSpinner.SetVisible(false);
            contentMatchListingList.SetData(winnersList);
            Invoke(UpdateMatchListMethodName, 5);
        }
        
        private void OnRoomGroupUnsubscribe(ServerCommand obj)
        {

        }
        
        private MatchListingProvider winnersList = new MatchListingProvider();

        protected override void OnDie()
        {
            base.OnDie();
            gameClient.RequestUnsubscribeGroup(groupName);
        }
    }
}
