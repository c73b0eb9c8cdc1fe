/*
 * Hashable wrapper around a single array of button strings, exposed read-only as Buttons.
 */
#region namespaces

using TaldaRio.Extensions;


#endregion


namespace TaldaRio.Settings
{
    public class LobbyButtonsOptionsElement : Hashable
    {
        #region Public Properties
        #region buttons
        [HashableField("buttons", null, "Buttons")]
        private string[] buttons;

        public string[] Buttons
        {
            get { return buttons; }
        }
        #endregion
        #endregion
    }
}
