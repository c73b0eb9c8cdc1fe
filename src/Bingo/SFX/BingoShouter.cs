/*
 * Plays the bingo game's sound shouts on top of the common shouter. It registers a resources bank
 * that maps both background music keys to the "background" clip. It also advertises the bingo,
 * voice, 75-ball and minigame key enums. The coin, credit and experience shouts are withheld
 * during 75-ball play. BingoShouterBankBundle and BingoShouterBankDefinition each list a subset of
 * those keys for their own banks.
 */
using Bingo;
using TaldaRio;
using TaldaRio.Bingo;
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;

namespace Bingo.SFX
{

    public class BingoShouter : CommonShouter<BingoShouter>
    {
        private BingoGameClient bingoGameClient;
        /// <summary>
        /// Filled in InitBanks, after the base banks and the resources bank are registered, and
        /// read by GetShouterBank.
        /// </summary>
        private List<string> restrictedShoutsInGame75 = new List<string>();

        protected override void InitBanks()
        {
            base.InitBanks();

            RegisterBank(new BingoShouterBankFromResources());

            restrictedShoutsInGame75.Add(CommonShouterKeys.CoinsAdded.Name());
            restrictedShoutsInGame75.Add(CommonShouterKeys.CreditsAdded.Name());
            restrictedShoutsInGame75.Add(CommonShouterKeys.ExpAdded.Name());
        }

        public override List<String> GetKeys()
        {
            List<string> keys = base.GetKeys();
            keys.AddRange(typeof(BingoShouterKeys).EnumNames());
            keys.AddRange(typeof(BingoVoiceShouterKeys).EnumNames());
            keys.AddRange(typeof(Bingo75ShouterKeys).EnumNames());
            keys.AddRange(typeof(MinigameSFXKeys).EnumNames());

            return keys;
        }

        public override ShouterBank GetShouterBank(string shout)
        {
            // Returns null, so no bank serves the shout, when the predicate holds for a current
            // Bingo75GameScene: its playWidget exists, it is not store time, and the shout is
            // restricted. Otherwise it defers to the base lookup.
            return this.WithScene((Bingo75GameScene scene) => scene.playWidget != null && !scene.IsStoreTime && restrictedShoutsInGame75.Contains(shout)) ? null : base.GetShouterBank(shout);
        }

        public class BingoShouterBankFromResources : ShouterBankFromResources
        {
            protected override bool IsGameBank()
            {
                return true;
            }

            protected override bool InitBank()
            {
                var ret = base.InitBank();

                // The background entries are added only when the base bank initialised, and the
                // base result is returned unchanged either way.
                if (ret)
                {
                    AddToBank(
                        CommonShouterKeys.BackgroundMusicEntry,
                        Ls("background"));

                    AddToBank(
                       CommonShouterKeys.BackgroundMusic,
                        Ls("background"));
                }

                return ret;
            }
        }
    }

    public class BingoShouterBankBundle : ShouterBankBundle
    {
        /// <summary>
        /// Leaves out BingoVoiceShouterKeys, which BingoVoiceShouterBankBundle lists on its own.
        /// </summary>
        protected override string[] GetBankKeys()
        {
            var keys = new List<string>();

            keys.AddRange(typeof(BingoShouterKeys).EnumNames());
            keys.AddRange(typeof(Bingo75ShouterKeys).EnumNames());
            keys.AddRange(typeof(MinigameSFXKeys).EnumNames());

            return keys.ToArray();
        }
    }

    public class BingoShouterBankDefinition : ShouterBankDefinition
    {
        public override List<string> GetKeys()
        {
            var ret = new List<string>();
            ret.AddRange(typeof(BingoShouterKeys).EnumNames());
            ret.AddRange(typeof(BingoVoiceShouterKeys).EnumNames());
            return ret;
        }
    }
}
