/*
 * Keeps a tournament button in step with the server. It asks the current scene for tournament
 * data, and server event handlers store the tournament and the player's joined, playing, winner
 * and free flags. The handlers that store data end in UpdateTournamentInfo, which clears the
 * pending-request flag, recomputes the next round index and refreshes an open info popup. Update
 * checks the next round's deadline every frame and asks for fresh data once it has passed. A tap
 * opens an info popup built from the stored state, or a generic notice when no tournament is
 * stored.
 */
using System;
using TaldaRio.Tournaments;
using Sfs2X.Entities.Data;

namespace TaldaRio.Tournaments
{
    public class WidgetTournamentButton : Button
    {
        #region Public properties

        /// <summary>
        /// Last tournament received. Null means none, which makes a tap open the generic notice and
        /// switches off the deadline check in Update.
        /// </summary>
        private Tournament     activeTournament      = null;
        private bool           joined                = false;
        private bool           playing               = false;
        private bool           winner                = false;
        private bool           free                  = false;
        /// <summary>
        /// Index into activeTournament.Rounds, set by UpdateTournamentInfo. A value of -1, or any
        /// value outside the round list, switches off the deadline check in Update.
        /// </summary>
        private int            nextRound             = -1;
            
        #endregion

        #region Private methods

        /// <summary>
        /// Set when a request is sent and cleared only in UpdateTournamentInfo. While it is set,
        /// Update sends no further request, so a passed deadline produces one request instead of
        /// one per frame.
        /// </summary>
        private bool tournamentDataRequested = false;

        private static Action<PopupGeneric> des;

        #endregion

        #region Private methods

        protected override void OnStart()
        {
            base.OnStart();
			
            OnTouched = button =>
            {
                OpenTournamentPopup();
            };

            // On Start, cargamos los datos de los torneos.
            RequestTournamentData();
        }

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            SubscribeToServerEvent("tournament.info", OnTournamentInfo);
            SubscribeToServerEvent("tournament.next", OnTournamentNext);
            SubscribeToServerEvent("tournament.join", OnTournamentJoin);
            SubscribeToServerEvent("tournament.loseRound", OnTournamentLoseRound);
            SubscribeToServerEvent("tournament.winRound", OnTournamentWinRound);
            SubscribeToServerEvent("tournament.winTournament", OnTournamentWinTournament);
        }

        public void Update() {
            base.OnUpdate();
            if (CurrentScene != null && CurrentScene.HasTournamentNext && activeTournament != null && nextRound > -1 && nextRound < activeTournament.Rounds.Count&& !tournamentDataRequested)
            {
                    // An active round counts down to its End, any other round to its Start, both
                    // against the server-adjusted clock. For example, Start 5000 with a server
                    // time of 5000 leaves 0, which triggers a request.
                    long timeLeft = (activeTournament.Rounds[nextRound].Active
                                                 ? activeTournament.Rounds[nextRound].End
                                                 : activeTournament.Rounds[nextRound].Start) - gameClient.AdjustedServerTime;

                    if (timeLeft <= 0)
                    {
                        RequestTournamentData();
                    }
            }
        }
        
        #endregion
        
        #region Public methods

        private void RequestTournamentData()
        {
            tournamentDataRequested = true;
            CurrentScene.RequestTournamentData();
        }

        private void OpenTournamentPopup()
        {
            // A second tap while the info popup is open does nothing, so popups do not stack.
            if (IsPopupOpen<PopupTournamentInfo>())
            {
                return;
            }

            if (activeTournament != null)
            {
                // Not Opened -> Show It
                OpenPopup<PopupTournamentInfo>(popup =>
                {
                    popup.Init(activeTournament, joined, playing, winner, free, nextRound);
                });
            }
            else
            {
                OpenPopup<PopupGeneric>(popup =>
                {
                    popup.Init(
                        Singleton<Locales>.Instance.Get("PopupTournamentInfo.Tournaments")
                        , Singleton<Locales>.Instance.Get("PopupTournamentInfo.NoTournamentActive"), 1);
                });
            }
            
        }

        #endregion


        #region SmartFox callbacks

        private void OnTournamentNext(ServerCommand command)
        {
            SFSObject response = (SFSObject)command.SmartFoxEvent.Params["params"];

            ISFSObject tournament = response.GetSFSObject("tournament");

            // A next event without a tournament is ignored. The previous tournament and flags are
            // kept, and a pending request flag stays set.
            if (tournament == null)
            {
                return;
            }

            if (tournament != null)
            {
                activeTournament = new Tournament(tournament);
            }

            // This is the only handler that sets all four flags; winner and free change nowhere
            // else.
            joined = response.GetBool("joined");
            playing = response.GetBool("playing");
            winner = response.GetBool("winner");
            free = response.GetBool("free");

            UpdateTournamentInfo();
        }

        private void OnTournamentInfo(ServerCommand command)
        {
            SFSObject response = (SFSObject)command.SmartFoxEvent.Params["params"];

            ISFSObject tournament = response.GetSFSObject("tournament");

            // Info replaces or clears the tournament but leaves the player flags as they were.
            if (tournament != null)
            {
                activeTournament = new Tournament(tournament);
            }
            else
            {
                activeTournament = null;
            }

            UpdateTournamentInfo();
        }

        private void OnTournamentJoin(ServerCommand command)
        {
            SFSObject response = (SFSObject) command.SmartFoxEvent.Params["params"];

            ISFSObject tournament = response.GetSFSObject("tournament");

            if (tournament != null)
            {
                activeTournament = new Tournament(tournament);
            }
            else
            {
                activeTournament = null;
            }

            // Join refreshes only joined and playing; winner and free keep their earlier values.
            joined = response.GetBool("joined");
            playing = response.GetBool("playing");

            UpdateTournamentInfo();
        }

        private void OnTournamentLoseRound(ServerCommand command)
        {
            SFSObject response = (SFSObject) command.SmartFoxEvent.Params["params"];

            // Round results store no state here. The handler only asks for a fresh snapshot, which
            // then arrives through the other handlers.
            RequestTournamentData();
        }

        private void OnTournamentWinRound(ServerCommand command)
        {
            SFSObject response = (SFSObject) command.SmartFoxEvent.Params["params"];

            RequestTournamentData();
        }

        private void OnTournamentWinTournament(ServerCommand command)
        {
            SFSObject response = (SFSObject) command.SmartFoxEvent.Params["params"];
        }

        #endregion

        #region Anathomy callbacks

        private void UpdateTournamentInfo()
        {
            tournamentDataRequested = false;

            // Recomputed on each update, so the deadline check and the popup use the round that
            // matches the newly stored tournament.
            nextRound = GameClient.GetTournamentNextRound(activeTournament);

            // An open info popup is re-initialized with the new state; a closed one gets it on the
            // next tap.
            if (IsPopupOpen<PopupTournamentInfo>())
            {
                PopupTournamentInfo popup = Node.CurrentScene.FindPopup<PopupTournamentInfo>();

                popup.Init(activeTournament, joined, playing, winner, free, nextRound);
            }
        }

        #endregion
    }
}
