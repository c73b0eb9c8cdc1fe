/*
 * Serializable record of a default game-mode choice: a locale, a game mode id and an optional test
 * gate that is checked against the user's variables.
 */
#region namespaces

using System;
using TaldaRio.Extensions;
using UnityEngine;


#endregion


namespace TaldaRio.Settings
{
    [Serializable]
    public class DefaultGameModeHash : Hashable
    {
        #region Public Properties
        #region Locale
        [HashableField("locale", null, "Locale")]
        [SerializeField]
        private string locale;

        public string Locale
        {
            get { return locale; }
        }
        #endregion
        #region GameModeId
        [HashableField("game_mode_id", -1, "GameModeId")]
        [SerializeField]
        private int gameModeId = -1;

        public int GameModeId
        {
            get { return gameModeId; }
        }
        #endregion
        #region TestAN
        [HashableField("test_an", -1, "TestAN")]
        [SerializeField]
        private int testAN = -1;

        public int TestAN
        {
            get { return testAN; }
        }
        #endregion
        #endregion
        /// <summary>
        /// Returns true only when TestAN is positive and the user's index for that test is 0. With
        /// the initial -1, or with 0, it returns false without calling GetTestANIndex.
        /// </summary>
        public bool CheckTestAN(UserVariables User)
        {
            return TestAN > 0 && User.GetTestANIndex(TestAN) == 0;
        }
    }
}
