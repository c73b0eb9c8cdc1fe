/*
 * Shows one game of a round as two player slots, or hides itself when the game is null. When a
 * second player is missing, that slot shows the "not presented" placeholder. The background sprite
 * is mirrored (x scale -1) when the first player won. Otherwise the scale is reset to 1, so a
 * reused widget never keeps an earlier flip.
 */
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;

namespace TaldaRio.Tournaments
{
    public class WidgetTournamentRoundDuel : Node
    {

        public void Init(TournamentGame game)
        {
            if (game == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            WidgetTournamentPlayer player1 = GetChildGameObject("Player1").GetComponent<WidgetTournamentPlayer>();
            WidgetTournamentPlayer player2 = GetChildGameObject("Player2").GetComponent<WidgetTournamentPlayer>();

            // With no players, the first slot is not initialized and keeps whatever it showed
            // before.
            if (game.Players.Count > 0)
            {
                player1.Init(game.Players[0]);
            }
            if (game.Players.Count > 1)
            {
                player2.Init(game.Players[1]);
            }
            else
            {
                player2.InitNotPresented();
            }

            if (game.Players.Count > 0 && game.Players[0].Winner)
            {
                GetComponent<tk2dBaseSprite>().scale = new Vector3(-1,1,1);
            }
            else
            {
                GetComponent<tk2dBaseSprite>().scale = new Vector3(1,1,1);
            }
        }
    }
}
