namespace TaldaRio.Tournaments
{
    /// <summary>
    /// The active tournament: title, description, prize, players, the player's state in it (joined,
    /// playing, winner, next round) and a join button while the player is not in it yet.
    /// </summary>
    public class PopupTournamentInfo : Popup
    {
        protected override void OnAwake()
        {
            base.OnAwake();

            GetChildButton("ButtonClose").OnTouched = _ => Close();
        }

        /// <summary>
        /// Runs again on every tournament update while the popup is open.
        /// </summary>
        public void Init(Tournament tournament, bool joined, bool playing, bool winner, bool free, int nextRound)
        {
            GetChildLabel("LabelTitle").text = tournament.Title;
            GetChildLabel("LabelDescription").text = tournament.Description;
            GetChildLabel("LabelCoins").text = free ? Locales.Instance.Get("PopupTournamentInfo.Free") : tournament.Coins.ToString();
            GetChildLabel("LabelPlayers").text = string.Format("{0}/{1}", tournament.CountPlayers, tournament.MaxPlayer);

            string state = winner ? "Winner" : playing ? "Playing" : joined ? "Joined" : "NotJoined";
            GetChildLabel("LabelState").text = Locales.Instance.Get("PopupTournamentInfo." + state, nextRound);

            Button join = GetChildButton("ButtonJoin");
            join.gameObject.SetActive(!joined && tournament.Active);
            join.OnTouched = _ =>
            {
                gameClient.RequestTournamentJoin();
                join.gameObject.SetActive(false);
            };
        }
    }
}
