/*
 * Plays one-shot sound effects for the general bingo game, each through the GameClient's Shouter
 * reached by the PersistentSingleton variant with ShowInHierarchyNoSpawn. Every method plays a
 * single shout with no index or completion callback, so unlike Bingo75SFX nothing here prevents
 * overlapping plays or loops. Card cell sounds are chosen through the CellAudioSFX enum rather
 * than called directly.
 */
using TaldaRio;

namespace Bingo.SFX
{
    public static class BingoSFX
    {

        /// <summary>
        /// A single countdown shout, not the looping one that Bingo75SFX.PlayCountdown starts and
        /// StopCountdown ends.
        /// </summary>
        public static void PlayCountdown()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.Countdown);
        }

        public static void PlayPickCoins()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.PickCoins);
        }

        public static void PlayPickPoint()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.PickPoint);
        }

        public static void PlayPowerUpCoins()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.PowerUpCoins);
        }

        /// <summary>
        /// Private; reached only through PlayCellAudio with CellAudioSFX.PopCard.
        /// </summary>
        private static void PlayPop()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.Pop);
        }
        /// <summary>
        /// Private; reached only through PlayCellAudio with CellAudioSFX.Line.
        /// </summary>
        private static void PlayLine()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.Line);
        }
        /// <summary>
        /// None, and any value not listed in the switch, falls through without playing anything.
        /// </summary>
        public static void PlayCellAudio(CellAudioSFX sfx)
        {
            switch(sfx)
            {
            case CellAudioSFX.PopCard: 
                BingoSFX.PlayPop();
                break;
            case CellAudioSFX.Line:
                BingoSFX.PlayLine();
                break;
            }
        }

        public static void PlayWin2Lines()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.Win2Lines);
        }

        public static void PlayWinBingo()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.WinBingo);
        }
        
        public static void PlayWinLine()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.WinLine);
        }

        public static void PlayWinSuperBingo()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.WinSuperBingo);
        }

        /// <summary>
        /// The prize and bingo win sounds use the shared CommonSFXKeys rather than the bingo keys;
        /// the prize plays SFX_002, while the bingo win below plays SFX_001.
        /// </summary>
        public static void PlayUserWinsPrize()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_002);
        }
        
        public static void PlayUserWinsBingo()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonSFXKeys.SFX_001);
        }

        public static void PlayExtraballLose()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.ExtraballLose);
        }
        
        public static void PlayExtraballWin1()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.ExtraballWin1);
        }
        
        public static void PlayExtraballWin2()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.ExtraballWin2);
        }

        #region LuckyBall
        /// <summary>
        /// Each lucky ball method plays one key and none triggers another, so callers decide their
        /// order.
        /// </summary>
        public static void PlayLuckyBallBuy()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.LuckyBallBuy);
        }
        public static void PlayLuckyBallChimes()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.LuckyBallChimes);
        }
        public static void PlayLuckyBallSelect()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.LuckyBallSelect);
        }
        public static void PlayLuckyBallWin()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.LuckyBallWin);
        }
        public static void PlayLuckyBallWinOpen()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouterKeys.LuckyBallWinOpen);
        }
        #endregion

        /// <summary>
        /// None is the first member, so a default-initialised value of this type plays nothing when
        /// passed to PlayCellAudio.
        /// </summary>
        public enum CellAudioSFX
        {
            None,
            PopCard,
            Line
        }
    }
}
