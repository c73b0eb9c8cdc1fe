using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Asks the room to double the bet: shows the current and the proposed bet, and accepting
    /// proposes the increase to the other players.
    /// </summary>
    public class PopupIncreaseBet : Popup
    {
        [SerializeField] tk2dTextMesh labelCurrentBet;
        [SerializeField] tk2dTextMesh labelNewBet;
        [SerializeField] Button buttonAccept;
        [SerializeField] Button buttonClose;

        public void Init(long userBet)
        {
            labelCurrentBet.text = userBet.ToString();
            labelNewBet.text = (userBet * 2).ToString();

            buttonAccept.OnTouched = _ =>
            {
                gameClient.RequestIncreaseBet(userBet);
                Close();
            };
            buttonClose.OnTouched = _ => Close();
        }
    }
}
