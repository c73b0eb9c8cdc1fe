/*
 * Shows a tournament's prizes and the winners of one round. Init fills the prize labels and item
 * sprites right away from the Tournament object, prepares the scroll list and requests the round
 * info. Init therefore needs a non-null tournament. When the "tournament.info" reply for the same
 * round arrives, the winners of each game are collected in game order. They are cut into groups of
 * up to four, and each group becomes one row of WidgetTournamentWinnersList.
 */
using System.Collections.Generic;
using TaldaRio;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using TaldaRio.UI;

namespace TaldaRio.Tournaments
{
    public class WidgetTournamentWinnersContent : Node
    {
        private WidgetTournamentWinnersList contentTournamentWinnersList;
        private int round;

        private TournamentWinnersListProvider winnersList = new TournamentWinnersListProvider();

        protected override void RegisterServerCommands()
        {
            base.RegisterServerCommands();

            SubscribeToServerEvent("tournament.info", OnTournamentInfo);
        }

        public void Init(int round, int defaultZ, Tournament tournament)
        {
            this.defaultZ = defaultZ;

            this.round = round;
            UpdateTournamentPrizes(tournament);

            contentTournamentWinnersList = GetComponent<WidgetTournamentWinnersList>();
            contentTournamentWinnersList.InitializeElementTemplate();

            gameClient.RequestTournamentInfo(round);
        }

        private void UpdateTournamentPrizes(Tournament tournament)
        {
            // Both currency labels start hidden and appear only when a matching prize exists. If
            // several coin or credit prizes are present, the last one's value is shown.
            tk2dTextMesh labelCoins = GetChildLabel("LabelCoins");
            labelCoins.SetActive(false);

            tk2dTextMesh labelCredits = GetChildLabel("LabelCredits");
            labelCredits.SetActive(false);

            // Counts the item prizes placed so far. It names the target slot
            // (VirtualRewardPosition0 to VirtualRewardPosition2), and the < 3 check skips every
            // item prize after the third.
            int virtualGoodCont = 0;
            for (int i = 0; i < tournament.Prizes.Count; i++)
            {
                Benefit benefit = tournament.Prizes[i];

                if (benefit.IsCoins())
                {
                    labelCoins.SetActive(true);
                    labelCoins.text = benefit.IntValue.ToStringLocale();
                }
                else if (benefit.IsCredits())
                {
                    labelCredits.SetActive(true);
                    labelCredits.text = benefit.IntValue.ToStringLocale();
                }
                else if (benefit.IsItem() && virtualGoodCont < 3)
                {
                    Item item = benefit.GetValue() as Item;

                    RemoteSprite remoteSprite =
                        GetChildGameObject("VirtualRewardPosition" + virtualGoodCont).GetComponent<RemoteSprite>();

                    remoteSprite.SetSprite(item.StoreGraphic);

                    virtualGoodCont++;
                }
            }
        }

        private void OnTournamentInfo(ServerCommand command)
        {
            SFSObject result = (SFSObject) command.SmartFoxEvent.Params["params"];

            // Replies for other rounds, or with no idRound (read as -1), are ignored.
            int idRound = result.GetInt("idRound", -1);

            if (idRound == round)
            {
                List<TournamentGame> games = SFSObjectWrapper<TournamentGame>
                    .CreateFromArray(result.GetArray("games", new SFSArray()));

                List<TournamentPlayerGroup> winnersGroup = new List<TournamentPlayerGroup>();

                // Winners build up across games until a group is closed, so one group can span
                // several games.
                List<TournamentPlayer> winners = new List<TournamentPlayer>();
                for (int i = 0; i < games.Count; i++)
                {
                    for (int j = 0; j < games[i].Players.Count; j++)
                    {
                        if (games[i].Players[j].Winner)
                        {
                            winners.Add(games[i].Players[j]);
                        }
                    }
                    // A group closes when it reaches exactly four winners or at the last game.
                    // With 10 games of one winner each, the groups hold 4, 4 and 2 players.
                    if (winners.Count == 4 || i == games.Count - 1)
                    {
                        winnersGroup.Add(new TournamentPlayerGroup(winners));
                        winners = new List<TournamentPlayer>();
                    }
                    
                }

                // The same provider instance is cleared and refilled, so the list always sees one
                // object.
                this.winnersList.Clear();
                this.winnersList.AddRange(winnersGroup);

                contentTournamentWinnersList.Init(winnersList);

                // The "no info" label appears only when the reply has no games.
                GetChildLabel("LabelNoInfo")
                    .SetActive(games.Count == 0);
            }
        }
    }
}
