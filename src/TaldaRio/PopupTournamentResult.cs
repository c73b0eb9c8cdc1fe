using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Outcome of a tournament round for the player: won the tournament, won a round (with the
    /// next round), or lost.
    /// </summary>
    public class PopupTournamentResult : Popup
    {
        public enum Result
        {
            WinTournament,
            WinRound,
            LoseRound
        }

        [SerializeField] tk2dTextMesh labelTitle;
        [SerializeField] tk2dTextMesh labelText;
        [SerializeField] Button buttonAccept;

        /// <summary>
        /// nextRound is -1 when there is no next round to show.
        /// </summary>
        public void Init(Result result, long nextRound)
        {
            labelTitle.text = Locales.Instance.Get("PopupTournamentResult." + result + ".Title");
            labelText.text = nextRound < 0
                ? Locales.Instance.Get("PopupTournamentResult." + result)
                : Locales.Instance.Get("PopupTournamentResult." + result, nextRound);

            buttonAccept.OnTouched = _ => Close();
        }
    }
}
