namespace TaldaRio
{
    /// <summary>
    /// Asks the room to double the bet: shows the current and the proposed bet, and accepting
    /// proposes the increase to the other players.
    /// </summary>
    public class PopupIncreaseBet : Popup
    {
        public void Init(long userBet)
        {
            GetChildLabel("LabelCurrentBet").text = userBet.ToString();
            GetChildLabel("LabelNewBet").text = (userBet * 2).ToString();

            GetChildButton("ButtonAccept").OnTouched = _ =>
            {
                gameClient.RequestIncreaseBet(userBet);
                Close();
            };
            GetChildButton("ButtonClose").OnTouched = _ => Close();
        }
    }
}
