/*
 * Tabbed popup listing bingo tournaments: active and past tournaments, this week's ranking, and
 * last week's ranking with a podium. The first tab is filled by a chain of calls: a player history
 * request, then a "bingo" room list, then a "tombola" room list, then an HTTP gift fetch, after
 * which rows are built and the popup slides in. Each ranking tab makes one ranking HTTP request,
 * plus a position request when the player is missing from the returned list. Each tab builds its
 * content only on its first selection, guarded by a configured flag, and shows the spinner while
 * waiting.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.Model.Ranking;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GridLayout = TaldaRio.GridLayout;

namespace Bingo
{
    public class PopupBingoTournaments : PopupTabs
    {
        public GameObject WidgetLastTournaments;
        public GameObject WidgetThisWeekRanking;
        public GameObject WidgetLastWeekPodium;
        public GameObject WidgetLastWeekRow;
        public GameObject Spinner;
        public GameObject Pop;
        public LastTournamentsInfoBox InfoBox;
        public Button HelpButton;

        /// <summary>
        /// Player tournament history from the server. OnTournamentPlayerHistory sets it before the
        /// room-list chain starts, and ConfigureTournamentsTab reads its PlayerHistory.
        /// </summary>
        private BingoLastTournamentsData data;
        /// <summary>
        /// Tournament data of active rooms, filled from the "bingo" and "tombola" room lists. These
        /// become rows placed ahead of the history rows.
        /// </summary>
        private List<BingoTournamentData> activeBingo90Tournaments;
        private List<BingoTournamentData> activeTombolaTournaments;

        /// <summary>
        /// Counts the room lists handled: 0 means the next matching list is the bingo one and 1
        /// means the tombola one. It is never reset, so once it reaches 2, later lists in the zone
        /// match no case and are ignored.
        /// </summary>
        private int roomsRequested = 0;
        private bool requestThisWeek = false;
        private bool requestLastWeek = false;
        /// <summary>
        /// Room lists are requested in this zone. A list received for any other zone closes the
        /// popup.
        /// </summary>
        private string zone = "tournaments";
        /// <summary>
        /// Resting position captured in PreInit; the intro tween moves Pop back here.
        /// </summary>
        private Vector2 defaultPosition;
        /// <summary>
        /// Set by the first ShowPopup call, so the slide-in runs once, whichever tab finishes
        /// loading first.
        /// </summary>
        private bool visible;
        /// <summary>
        /// The configured flags are set as soon as a tab's request is sent, not when it completes,
        /// so returning to a tab while it loads sends no second request.
        /// </summary>
        private bool tournamentsTabConfigured = false;
        private bool thisWeekTabConfigured = false;
        private bool lastWeekTabConfigured = false;
        /// <summary>
        /// Limits the player history request to one per popup instance, even if InitTournamentsTab
        /// is called again.
        /// </summary>
        private bool tournamentsHistoryRequested = false;

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            // "room.list" stays subscribed only until the tournaments tab is built; both
            // ConfigureTournamentsTab callbacks unsubscribe it.
            SubscribeToServerEvent("room.list", OnReceivedRoomList);
            SubscribeToServerExtension("room.tournamentPlayerHistory", OnTournamentPlayerHistory);
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            activeBingo90Tournaments = new List<BingoTournamentData>();
            activeTombolaTournaments = new List<BingoTournamentData>();
            GetChildButton("ButtonClose").Map(button => button.OnTouched = (Button _) => Close());
			// The hashtable is built once here and captured by the help handler, so every help
			// touch reports the same "bingoTournaments" help name.
			System.Collections.Hashtable clientData = new System.Collections.Hashtable();
            clientData.Add("help_name", "bingoTournaments");

            HelpButton.OnTouched = (Button b) =>
            {
                CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.HELP, clientData, null);
            };
        }

        public override void PreInit()
        {
            base.PreInit();
            // Records where the popup rests, then parks Pop at the right screen edge (x equal to
            // the screen width) at the same height, from where ShowPopup slides it in.
            defaultPosition = gameObject.transform.position;
            Pop.transform.position = new Vector2(Node.CurrentScene.MainCamera.ScreenExtents.width, transform.position.y);
        }

        public void InitTournamentsTab()
        {
            // Screen indices 0, 1 and 2 correspond to the tournaments, this-week and last-week
            // tabs, the same numbers passed to ShowPopup.
            Body.StartingScreen = 0;
            if (!tournamentsHistoryRequested)
            {
                tournamentsHistoryRequested = true;
                BingoGameClient client = gameClient as BingoGameClient;
                // The reply is handled by OnTournamentPlayerHistory, which starts the room-list
                // chain.
                client.RequestTournamentPlayerHistory();
            }
        }

        public void InitThisWeekTab()
        {
            Body.StartingScreen = 1;
            ConfigureThisWeekTab();
        }

        public void InitLastWeekTab()
        {
            Body.StartingScreen = 2;
            ConfigureLastWeekTab();
        }

        protected override void OnTabsChanged(GameObject newTab, List<GameObject> tabs)
        {
            // Tabs are matched by name: the selected tab gets the active colours and may start
            // loading, and every other tab gets the inactive colours.
            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i].name.Equals(newTab.name))
                {
                    tk2dBaseSprite tabSprite = newTab.GetComponent<tk2dBaseSprite>();
                    tk2dTextMesh tabTitle = GetChildLabel(newTab.name + "/Label");
                    tk2dTextMesh tabSubTitle = GetChildLabel(newTab.name + "/LabelSubtitle");
                    tabSprite.color = new Color32(27, 48, 115, 255);
                    tabTitle.color = new Color32(255, 172, 0, 255);
                    // The subtitle label is optional; only the title label is assumed to exist.
                    if (tabSubTitle)
                    {
                        tabSubTitle.color = new Color32(255, 172, 0, 255);
                    }

                    // Loading starts only on a tab's first selection; later selections only
                    // recolour. The spinner is moved to the world origin before it is shown.
                    switch (newTab.name)
                    {
                        case "TournamentsTab":
                            if (!tournamentsTabConfigured)
                            {
                                Spinner.transform.position = Vector3.zero;
                                Spinner.SetActive(true);
                                InitTournamentsTab();
                            }
                            break;
                        case "ThisWeekTab":
                            if (!thisWeekTabConfigured)
                            {
                                Spinner.transform.position = Vector3.zero;
                                Spinner.SetActive(true);
                                ConfigureThisWeekTab();
                            }
                            break;
                        case "LastWeekTab":
                            if (!lastWeekTabConfigured)
                            {
                                Spinner.transform.position = Vector3.zero;
                                Spinner.SetActive(true);
                                ConfigureLastWeekTab();
                            }
                            break;
                    }
                }
                else
                {
                    tk2dBaseSprite sprite = tabs[i].GetComponent<tk2dBaseSprite>();
                    tk2dTextMesh tabTitle = GetChildLabel(tabs[i].name + "/Label");
                    tk2dTextMesh tabSubTitle = GetChildLabel(tabs[i].name + "/LabelSubtitle");
                    sprite.color = new Color32(36, 64, 145, 255);
                    tabTitle.color = new Color32(74, 100, 158, 255);
                    if (tabSubTitle)
                    {
                        tabSubTitle.color = new Color32(74, 100, 158, 255);
                    }
                }
            }
        }

        void OnReceivedRoomList(ServerCommand command)
        {
            BaseEvent evt = command.SmartFoxEvent;
            SFSObject parameters = (SFSObject)evt.Params["params"];

            // A list without a "zone" value reads as empty and so closes the popup.
            if (parameters.GetString("zone", string.Empty).Equals(zone))
            {
                // roomsRequested decides which cache receives the list. This relies on the bingo
                // reply arriving before the tombola list is requested.
                switch (roomsRequested)
                {
                    case 0:
                        CacheBingoTournamentRooms(parameters);
                        break;
                    case 1:
                        CacheTombolaTournamentRooms(parameters);
                        break;
                }
            }
            else
            {
                Close();
            }
        }

        void OnTournamentPlayerHistory(ISFSObject obj)
        {
            BingoGameClient client = gameClient as BingoGameClient;
            data = SFSObjectWrapper<BingoLastTournamentsData>.CreateOrNull(obj);
            // Starts the room-list step; OnReceivedRoomList handles the reply while roomsRequested
            // is still 0.
            client.RequestRoomList("bingo", zone);
        }

        void CacheBingoTournamentRooms(SFSObject parameters)
        {
            ISFSArray roomArray = parameters.GetArray("rooms", null);

            if (roomArray != null)
            {
                // Keeps only rooms that have a game mode other than NONE and are valid and active.
                // Of those, only rooms carrying TournamentData become rows.
                var roomsList = SFSObjectWrapper<BingoRoom>
                    .EnumerateFromArray(roomArray)
                    .Where(r => r.GetRoomType() != BingoGameClient.BingoGameMode.NONE && r.IsValid && r.IsActive)
                    .ToList();

                for (int i = 0; i < roomsList.Count; i++)
                {
                    if (roomsList[i].TournamentData != null)
                    {
                        activeBingo90Tournaments.Add(roomsList[i].TournamentData);
                    }
                }
            }

            // Advanced before the tombola request so its reply reaches
            // CacheTombolaTournamentRooms. This also runs when the rooms array is missing, so the
            // chain continues with no bingo rows.
            roomsRequested++;
            BingoGameClient client = gameClient as BingoGameClient;
            client.RequestRoomList("tombola", zone);
        }

        void CacheTombolaTournamentRooms(SFSObject parameters)
        {
            ISFSArray roomArray = parameters.GetArray("rooms", null);

            if (roomArray != null)
            {
                var roomsList = SFSObjectWrapper<BingoRoom>
                    .EnumerateFromArray(roomArray)
                    .Where(r => r.GetRoomType() != BingoGameClient.BingoGameMode.NONE && r.IsValid && r.IsActive)
                    .ToList();

                for (int i = 0; i < roomsList.Count; i++)
                {
                    if (roomsList[i].TournamentData != null)
                    {
                        activeTombolaTournaments.Add(roomsList[i].TournamentData);
                    }
                }
            }

            
            // Last link of the chain: the tab is built only after both room lists have been
            // handled.
            ConfigureTournamentsTab();
        }

        void ConfigureTournamentsTab()
        {
            // Rows are built only in the success callback. On error the spinner is hidden and the
            // popup still slides in, but with no rows.
            GiftApiRequests.GetGifts(gifts =>
            {
                Transform content = GetChildGameObject("TournamentsContent").transform;
                GridLayout grid = content.GetOrAddComponent<GridLayout>();

                // Grid order: active bingo tournaments, then active tombola tournaments, then past
                // results.
                for (int i = 0; i < activeBingo90Tournaments.Count; i++)
                {
                    GameObject row = InstantiateObject(WidgetLastTournaments, content);
                    row.GetComponent<LastTournamentsRow>().InitActiveTournament(activeBingo90Tournaments[i].Tournament);
                }

                for (int i = 0; i < activeTombolaTournaments.Count; i++)
                {
                    GameObject row = InstantiateObject(WidgetLastTournaments, content);
                    row.GetComponent<LastTournamentsRow>().InitActiveTournament(activeTombolaTournaments[i].Tournament);
                }

                for (int i = 0; i < data.PlayerHistory.Count; i++)
                {
                    GameObject row = InstantiateObject(WidgetLastTournaments, content);
                    GiftModel gift = null;

                    // For a prized entry, keeps gifts whose Value equals the Prize, then those
                    // whose Date is between 0 and 100000 after the entry's Date, and attaches the
                    // first one left. Example: Prize 500, entry Date 1000, gifts (500, 1200) and
                    // (500, 900): only the first passes.
                    if (data.PlayerHistory[i].Prize > 0 && gifts != null && gifts.Count > 0)
                    {
                        var giftList = gifts.Where(g => g.Value == data.PlayerHistory[i].Prize).ToList();

                        if (giftList != null && giftList.Count > 0)
                        {
                            giftList = giftList.Where(g => (g.Date - data.PlayerHistory[i].Date) >= 0 && (g.Date - data.PlayerHistory[i].Date) <= 100000).ToList();
                        }

                        if (giftList != null && giftList.Count > 0)
                        {
                            gift = giftList[0];
                        }
                    }

                    row.GetComponent<LastTournamentsRow>().InitPastTournament(data.PlayerHistory[i], gift, InfoBox);
                }

                Spinner.SetActive(false);
                grid.Layout();
                // Unsubscribing ends room-list handling for this popup, so later lists no longer
                // reach OnReceivedRoomList.
                UnsubscribeToServerEvent("room.list");
                ShowPopup(0);
            },
            error =>
            {
                Spinner.SetActive(false);
                PSLog.E(CommonLogCategories.HTTP, true).Invoke(PSLog.Format("Error receiving gifts: {0}", error));
                UnsubscribeToServerEvent("room.list");
                ShowPopup(0);
            });

            tournamentsTabConfigured = true;
        }

        void ConfigureThisWeekTab()
        {
            // One ThisWeekRankingRow is built per entry, marking the current player's row; every
            // row also receives the total entry count.
            RankingApiRequests.GetRanking(RankingType.TOURNAMENTS, false, ranking =>
            {
                Transform content = GetChildGameObject("ThisWeekContent").transform;
                GridLayout grid = content.GetOrAddComponent<GridLayout>();
                bool found = false;

                for (int i = 0; i < ranking.Count; i++)
                {
                    bool isCurrentPlayer = ranking[i].IdUser == gameClient.GetPlayerTalsavikId();

                    if (isCurrentPlayer)
                    {
                        found = true;
                    }

                    GameObject rankingWidget = InstantiateObject(WidgetThisWeekRanking, content);

                    rankingWidget.GetComponent<ThisWeekRankingRow>().Init(ranking[i], isCurrentPlayer, ranking.Count);
                }

                // When the player is not in the list, a position request appends their own row
                // with a total of ranking.Count + 1 (30 entries give 31). The spinner, layout and
                // popup wait for that reply.
                if (!found)
                {
                    RankingApiRequests.GetRankingPosition(false, rankingPosition =>
                    {
                        Debug.LogError(ranking.Count);
                        for (int i = 0; i < rankingPosition.Count; i++)
                        {
                            if (rankingPosition[i].IdUser == gameClient.GetPlayerTalsavikId())
                            {
                                GameObject rankingWidget = InstantiateObject(WidgetThisWeekRanking, content);

                                rankingWidget.GetComponent<ThisWeekRankingRow>().Init(rankingPosition[i], true, ranking.Count + 1);
                            }
                        }

                        Spinner.SetActive(false);
                        grid.Layout();
                        ShowPopup(1);
                    }, null, 1);
                }
                else
                {
                    Spinner.SetActive(false);
                    grid.Layout();
                    ShowPopup(1);
                }

                grid.Layout();
            }, null, 30);

            thisWeekTabConfigured = true;
        }

        void ConfigureLastWeekTab()
        {
            RankingApiRequests.GetRanking(RankingType.TOURNAMENTS, true, ranking =>
            {
                Transform content = GetChildGameObject("LastWeekContent").transform;
                GridLayout grid = content.GetOrAddComponent<GridLayout>();
                bool found = false;
                // Holds at most three entries, which go to the podium widget.
                List<UserRank> podium = new List<UserRank>();

                // The first three entries, or all of them when the ranking is shorter, fill the
                // podium.
                for (int i = 0; i < 3 && i < ranking.Count; i++)
                {
                    bool isCurrentPlayer = ranking[i].IdUser == gameClient.GetPlayerTalsavikId();

                    if (isCurrentPlayer)
                    {
                        found = true;
                    }

                    podium.Add(ranking[i]);
                }

                // The podium widget is created even when the ranking is empty, in which case it
                // gets an empty list.
                GameObject rankingWidget = InstantiateObject(WidgetLastWeekPodium, content);

                rankingWidget.GetComponent<LastWeekPodium>().Init(podium);

                // Entries from index 3 on become plain rows. Unlike this week's tab, these rows
                // are not told which one is the current player; that is only tracked through
                // found.
                if (ranking.Count > 3)
                {
                    for (int i = 3; i < ranking.Count; i++)
                    {
                        bool isCurrentPlayer = ranking[i].IdUser == gameClient.GetPlayerTalsavikId();

                        if (isCurrentPlayer)
                        {
                            found = true;
                        }

                        rankingWidget = InstantiateObject(WidgetLastWeekRow, content);

                        rankingWidget.GetComponent<LastWeekRankingRow>().Init(ranking[i], ranking.Count + 1);
                    }
                }

                if (!found)
                {
                    // Same fallback as this week's tab: the player's own row is appended from the
                    // position request.
                    RankingApiRequests.GetRankingPosition(true, rankingPosition =>
                    {
                        for (int i = 0; i < rankingPosition.Count; i++)
                        {
                            if (rankingPosition[i].IdUser == gameClient.GetPlayerTalsavikId())
                            {
                                rankingWidget = InstantiateObject(WidgetLastWeekRow, content);

                                rankingWidget.GetComponent<LastWeekRankingRow>().Init(rankingPosition[i], ranking.Count + 1);
                            }
                        }

                        Spinner.SetActive(false);
                        grid.Layout();
                        ShowPopup(2);
                    }, null, 1);
                }
                else
                {
                    Spinner.SetActive(false);
                    grid.Layout();
                    ShowPopup(2);
                }

                grid.Layout();
            }, null, 30);

            lastWeekTabConfigured = true;
        }

        /// <summary>
        /// Only the first call has an effect: it hides the spinner and slides Pop to
        /// defaultPosition with an elastic ease over a duration of 1. Later calls from other tabs
        /// leave the popup where it is.
        /// </summary>
        void ShowPopup(int tabToShow)
        {
            if (!visible)
            {
                visible = true;

                Spinner.SetActive(false);
                Pop.GetOrAddComponent<Node>().RunAction(GetCustomIntoTween());
            }
        }

        NodeAction GetCustomIntoTween()
        {
            NodeActionMoveTo action = NodeActionMoveTo.Create(1, defaultPosition);
            action.Interpolator = Interpolator.Elastic06OutInst;
            return action;
        }

        /// <summary>
        /// The empty override suppresses the base intro; ShowPopup runs the entrance instead.
        /// </summary>
        public override void IntroTween() { }

        protected override NodeAction GetOutroTween()
        {
            // Slides the popup to the right screen edge, or to x 5000 when no scene is current.
            NodeActionMoveTo moveUp = NodeActionMoveTo.Create(outroAnimation.Duration, new Vector2(Node.CurrentScene == null ? 5000 : Node.CurrentScene.MainCamera.ScreenExtents.width, transform.position.y));
            moveUp.Interpolator = Interpolator.Elastic06InInst;
            return moveUp;
        }
    }
}
