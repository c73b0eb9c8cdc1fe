/*
 * Hashable record with two lists of lobby button option elements, newbie and normal. Both are
 * read-only and start null.
 */
#region namespaces

using TaldaRio.Extensions;


#endregion


namespace TaldaRio.Settings
{
    public class LobbyButtonsOptions : Hashable
    {
        #region Public Properties
        #region newbie
        [HashableField("newbie", null, "Newbie")]
        private LobbyButtonsOptionsElement[] newbie;

        public LobbyButtonsOptionsElement[] Newbie
        {
            get { return newbie; }
        }
        #endregion
        #region normal
        /// <summary>
        /// Both arrays are returned by reference, so a caller that edits an element changes the
        /// stored settings.
        /// </summary>
        [HashableField("normal", null, "Normal")]
        private LobbyButtonsOptionsElement[] normal;

        public LobbyButtonsOptionsElement[] Normal
        {
            get { return normal; }
        }
        #endregion
        #endregion
    }
}
