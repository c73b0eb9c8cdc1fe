/*
 * Requests the tournament info for one round and lists that round's games two per row. Init stores
 * the round, prepares the scroll list on the same GameObject and sends the request, so it must run
 * before the reply arrives. The "tournament.info" subscription receives replies for any round, and
 * only the one whose idRound matches is used.
 */
using Sfs2X.Entities.Data;
using TaldaRio;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.UI;

namespace TaldaRio.Tournaments
{
    public class WidgetTournamentRoundContent : Node
    {
        private WidgetTournamentRoundList contentTournamentRoundList;
        private int round;

        /// <summary>
        /// One provider is kept for the widget's lifetime; each matching reply clears it and
        /// refills it before handing it to the list.
        /// </summary>
        private TournamentRoundListProvider roundGamesList = new TournamentRoundListProvider();

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            SubscribeToServerEvent("tournament.info", OnTournamentInfo);
        }

        public void Init(int round, int defaultZ)
        {
            this.round = round;
            this.defaultZ = defaultZ;

            contentTournamentRoundList = GetComponent<WidgetTournamentRoundList>();
            contentTournamentRoundList.InitializeElementTemplate();

            gameClient.RequestTournamentInfo(round);
        }

        private void OnTournamentInfo(ServerCommand command)
        {
            SFSObject result = (SFSObject) command.SmartFoxEvent.Params["params"];

            // A reply without idRound reads as -1, and that is ignored unless the stored round is
            // itself -1.
            int idRound = result.GetInt("idRound", -1);

            if (idRound == round)
            {
                List<TournamentGame> games = SFSObjectWrapper<TournamentGame>
                    .CreateFromArray(result.GetArray("games", new SFSArray()));

                List<TournamentGamePair> roundGamesList = new List<TournamentGamePair>();
                
                for (int i = 0; i < games.Count; i++)
                {
                    // The i++ inside the call takes two games per loop pass. With 5 games the
                    // pairs are (0,1), (2,3) and (4,null), and the null hides the second duel of
                    // the last row.
                    roundGamesList.Add(new TournamentGamePair(games[i++], i >= games.Count ? null : games[i]));
                }

                this.roundGamesList.Clear();
                this.roundGamesList.AddRange(roundGamesList);

                contentTournamentRoundList.Init(this.roundGamesList);

                // The "no info" label appears only when the round has no games at all.
                GetChildLabel("LabelNoInfo")
                    .SetActive(games.Count == 0);
            }
        }
    }
}
