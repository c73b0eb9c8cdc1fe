using UnityEngine;

namespace TaldaRio.Tournaments
{
    /// <summary>
    /// The active tournament: title, description, prize, players, the player's state in it (joined,
    /// playing, winner, next round) and a join button while the player is not in it yet.
    /// </summary>
    public class PopupTournamentInfo : Popup
    {
        [SerializeField] tk2dTextMesh labelTitle;
        [SerializeField] tk2dTextMesh labelDescription;
        [SerializeField] tk2dTextMesh labelCoins;
        [SerializeField] tk2dTextMesh labelPlayers;
        [SerializeField] tk2dTextMesh labelState;
        [SerializeField] Button buttonJoin;
        [SerializeField] Button buttonClose;

        protected override void OnAwake()
        {
            base.OnAwake();

            buttonClose.OnTouched = _ => Close();
        }

        /// <summary>
        /// Runs again on every tournament update while the popup is open.
        /// </summary>
        public void Init(Tournament tournament, bool joined, bool playing, bool winner, bool free, int nextRound)
        {
            labelTitle.text = tournament.Title;
            labelDescription.text = tournament.Description;
            labelCoins.text = free ? Locales.Instance.Get("PopupTournamentInfo.Free") : tournament.Coins.ToString();
            labelPlayers.text = string.Format("{0}/{1}", tournament.CountPlayers, tournament.MaxPlayer);

            string state = winner ? "Winner" : playing ? "Playing" : joined ? "Joined" : "NotJoined";
            labelState.text = Locales.Instance.Get("PopupTournamentInfo." + state, nextRound);

            buttonJoin.gameObject.SetActive(!joined && tournament.Active);
            buttonJoin.OnTouched = _ =>
            {
                gameClient.RequestTournamentJoin();
                buttonJoin.gameObject.SetActive(false);
            };
        }
    }
}
