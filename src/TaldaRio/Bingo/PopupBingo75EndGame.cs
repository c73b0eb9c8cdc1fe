/*
 * End-of-round popups for 75-ball bingo: one loser variant and three winner variants. Each Init
 * shows only the "Virtual..." child group that matches the round type or the power-up Uid and
 * hides the others. It then fills the groups' labels with the prize and power-up progress, picks
 * coin or credit icons, and plays sounds. Every LaunchCampaign override passes a fixed winner flag
 * to the base: false for the loser and true for all winners, whatever argument it receives.
 */
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
    /// <summary>
    /// Loser popup for rounds that may carry a HOCUS tier or CAKE power-up.
    /// </summary>
    public class PopupBingo75EndGameLoserHocus75 : PopupBingo75EndGameLoser
    {
        /// <summary>
        /// wasPlayingSpecialRound and someoneWon are not read; only powerUpGame decides the layout,
        /// and the normal group is shown only when there is no power-up.
        /// </summary>
        public override void Init(bool wasPlayingSpecialRound, bool someoneWon, Bingo75PlayerPowerUpGame powerUpGame = null)
        {
            var virtualNormal = GetChildGameObject("VirtualNoWinNormal");

            if (virtualNormal != null)
            {
                virtualNormal.SetActive(powerUpGame == null);
            }

            //******************************************************
            // GET POWERUP PANEL IN CASE THE ACTIVE POWER UP IS HERE
            //******************************************************
          
            for (var i = 0; i < 3; i++)
            {
                // For i = 0..2 this builds the ids "HOCUS_T1" to "HOCUS_T3" and the child names
                // "Virtual_HOCUS_T1" etc.; a child that is missing is skipped.
                var hocusIndex = "HOCUS_T{0}".Fmt((i + 1).ToString());
                var virtualName = "Virtual_{0}".Fmt(hocusIndex);
                var virtualHocus = GetChildGameObject(virtualName);

                if (virtualHocus != null)
                {
                    // Only the group whose id equals the power-up Uid is shown. When a power-up
                    // exists, the labels of every existing HOCUS group are still filled below,
                    // including the hidden ones.
                    virtualHocus.SetActive(powerUpGame != null && powerUpGame.Uid == hocusIndex);

                    if (powerUpGame != null)
                    {
                        // Progress reads achieved/total, e.g. 2 of 5 events gives "2/5".
                        GetChildLabel("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelNumberItems".Fmt(virtualName)).text = "{0}/{1}".Fmt(powerUpGame.AmountOfEventsAchieved, powerUpGame.AmountOfEvents);
                        // The prize shows "+0" until achieved reaches the total, then the full
                        // amount: 2 of 5 gives "+0", while 5 of 5 with an amount of 100 gives
                        // "+100". The line after hides the label while the target is unmet, so the
                        // "+0" is not seen.
                        GetChildLabel("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue".Fmt(virtualName)).text = "+{0}".Fmt(powerUpGame.AmountOfEventsAchieved < powerUpGame.AmountOfEvents ? 0 : powerUpGame.PrizeCurrencyAmount);
                        // "COINS" selects the coin icon; any other currency string selects the
                        // credits icon.
                        GetChildSprite("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue/SpritePowerUpCurrency".Fmt(virtualName)).SetSprite(powerUpGame.PrizeCurrencyType == "COINS" ? "iconCoin" :  "iconCredits");
                        GetChildLabel("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue".Fmt(virtualName)).SetActive(powerUpGame.AmountOfEventsAchieved >= powerUpGame.AmountOfEvents);
                    }
                    else
                    {
                        // Without a power-up the whole progress panel is hidden.
                        GetChildGameObject("{0}/GameLabels/LabelSubtitle/PowerUpInfo".Fmt(virtualName)).SetActive(false);
                    }
                }
            }

            // CAKE
            var virtualCake = GetChildGameObject("VirtualNoWinCAKE");

            if (virtualCake != null)
            {
                // Same rules as the HOCUS groups, keyed on the Uid "CAKE".
                virtualCake.SetActive(powerUpGame != null && powerUpGame.Uid == "CAKE");

                if (powerUpGame != null)
                {
                    GetChildLabel("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelNumberItems").text = "{0}/{1}".Fmt(powerUpGame.AmountOfEventsAchieved, powerUpGame.AmountOfEvents);
                    GetChildLabel("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").text = "+{0}".Fmt(powerUpGame.AmountOfEventsAchieved < powerUpGame.AmountOfEvents ? 0 : powerUpGame.PrizeCurrencyAmount);
                    GetChildSprite("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue/SpritePowerUpCurrency").SetSprite( powerUpGame.PrizeCurrencyType == "COINS" ? "iconCoin" :  "iconCredits" );
                    GetChildLabel("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").SetActive(powerUpGame.AmountOfEventsAchieved >= powerUpGame.AmountOfEvents);
                }
                else
                {
                    GetChildGameObject("VirtualNoWinCAKE/GameLabels/LabelSubtitle/PowerUpInfo").SetActive(false);

                }
            }

            //*************************
            // SOUNDS
            //*************************
            GameClient.Instance.Shouter.Shout(global::Bingo.SFX.Bingo75ShouterKeys.GameOver);
            // The game-over effect is played right away; the two voice lines are queued after it.
            GameClient.Instance.Shouter.QueueShout(global::Bingo.SFX.BingoVoiceShouterKeys.End);
            GameClient.Instance.Shouter.QueueShout(global::Bingo.SFX.BingoVoiceShouterKeys.BingoOther);
        }

        protected override void LaunchCampaign(bool imWinner = false)
        {
            // The winner flag is always false here, even if true is passed.
            base.LaunchCampaign(false);
        }
    }

    /// <summary>
    /// Base winner popup; Init picks the normal or special-round group and does not read
    /// playerPowerUpGame.
    /// </summary>
    public class PopupBingo75EndGameWinner : PopupBingo75EndGameBase
    {
        public virtual void Init(long prize, string currency, bool specialRound, Bingo75PlayerPowerUpGame playerPowerUpGame = null)
        {
            var virtualNormal = GetChildGameObject("VirtualNormalRound");

            if (virtualNormal != null)
            {
                virtualNormal.SetActive(!specialRound);
                // Both groups get the same "+prize" text, formatted with ToStringLocale, e.g. 1500
                // becomes "+" followed by the locale-formatted 1500.
                GetChildLabel("VirtualNormalRound/GameLabels/LabelSubtitle").text = "+" + prize.ToStringLocale();
            }

            var virtualSpecial = GetChildGameObject("VirtualSpecialRound");

            if (virtualSpecial != null)
            {
                virtualSpecial.SetActive(specialRound);
                GetChildLabel("VirtualSpecialRound/GameLabels/LabelSubtitle").text = "+" + prize.ToStringLocale();
            }

            // Exactly one content block is shown for "COINS" or "CREDITS"; any other currency
            // string hides both. These children are fetched without a null check, so they must
            // exist.
            GetChildGameObject("ContentCoins").SetActive(currency == "COINS");
            GetChildGameObject("ContentCredits").SetActive(currency == "CREDITS");

            global::Bingo.SFX.BingoSFX.PlayWinBingo();
        }

        protected override void LaunchCampaign(bool imWinner = true)
        {
            // The winner flag is always true here.
            base.LaunchCampaign(true);
        }
    }

    /// <summary>
    /// Winner popup with a normal group plus CANDY and CAKE power-up groups; specialRound is not
    /// read.
    /// </summary>
    public class PopupBingo75EndGameWinnerCandy75 : PopupBingo75EndGameWinner
    {
        public override void Init(long prize, string currency, bool specialRound, Bingo75PlayerPowerUpGame powerUpGame = null)
        {
            var virtualNormal = GetChildGameObject("VirtualNormalRound");

            if (virtualNormal != null)
            {
                // The normal group is shown only when there is no power-up, and it carries the
                // prize and its currency icon.
                virtualNormal.SetActive(powerUpGame == null);
                GetChildLabel("VirtualNormalRound/GameLabels/LabelSubtitle").Map((x) => x.text = "+" + prize.ToStringLocale());
                GetChildSprite("VirtualNormalRound/GameLabels/LabelSubtitle/SpritePrizeCurrency").Map((x) => x.SetSprite(currency == "COINS" ? "iconCoin" : "iconCredits"));
            }

            var virtulaCandy = GetChildGameObject("VirtualCANDY");

            if (virtulaCandy != null)
            {
                // Shown only for Uid "CANDY"; its prize label and icon are filled even while it is
                // hidden.
                virtulaCandy.SetActive(powerUpGame != null && powerUpGame.Uid == "CANDY");
                GetChildLabel("VirtualCANDY/GameLabels/LabelSubtitle").Map((x) => x.text = "+" + prize.ToStringLocale());
                GetChildSprite("VirtualCANDY/GameLabels/LabelSubtitle/SpritePrizeCurrency").Map((x) => x.SetSprite(currency == "COINS" ? "iconCoin" : "iconCredits"));

                if (powerUpGame != null)
                {
                    // CANDY reports the count as "x" plus events achieved (e.g. "x3") and shows
                    // the accumulated prize and currency type. It has no total and no gating,
                    // unlike CAKE below.
                    GetChildLabel("VirtualCANDY/GameLabels/LabelSubtitle/PowerUpInfo/LabelNumberItems").Map((x) => x.text = "x" + powerUpGame.AmountOfEventsAchieved );
                    GetChildLabel("VirtualCANDY/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").Map((x) => x.text = "+" + powerUpGame.PrizeCurrencyAccumulatedAmount);
                    GetChildSprite("VirtualCANDY/GameLabels/LabelSubtitle/PowerUpInfo/SpritePowerUpCurrency").Map((x) => x.SetSprite(powerUpGame.PrizeCurrencyAccumulatedType == "COINS" ? "iconCoin" : "iconCredits" ));
                }
                else
                {
                    GetChildGameObject("VirtualCANDY/GameLabels/LabelSubtitle/PowerUpInfo").Map((x) => x.SetActive(false));
                }
            }

            var virtualCake = GetChildGameObject("VirtualCAKE");

            if (virtualCake != null)
            {
                virtualCake.SetActive(powerUpGame != null && powerUpGame.Uid == "CAKE");
                GetChildLabel("VirtualCAKE/GameLabels/LabelSubtitle").Map((x) => x.text = "+" + prize.ToStringLocale());
                GetChildSprite("VirtualCAKE/GameLabels/LabelSubtitle/SpritePrizeCurrency").Map((x) => x.SetSprite(currency == "COINS" ? "iconCoin" : "iconCredits"));

                if (powerUpGame != null)
                {
                    // CAKE uses the same achieved/total text and reached-target gating as in the
                    // loser popup: under the target the prize is "+0" and its label is hidden.
                    GetChildLabel("VirtualCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelNumberItems").Map((x) => x.text = "{0}/{1}".Fmt(powerUpGame.AmountOfEventsAchieved, powerUpGame.AmountOfEvents));
                    GetChildLabel("VirtualCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").Map((x) => x.text = "+{0}".Fmt( powerUpGame.AmountOfEventsAchieved < powerUpGame.AmountOfEvents ? 0 :  powerUpGame.PrizeCurrencyAmount));
                    GetChildSprite("VirtualCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue/SpritePowerUpCurrency").Map((x) => x.SetSprite( powerUpGame.PrizeCurrencyType == "COINS" ? "iconCoin" :  "iconCredits" ));
                    GetChildLabel("VirtualCAKE/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue").Map(x => x.SetActive(powerUpGame.AmountOfEventsAchieved >= powerUpGame.AmountOfEvents));
                }
                else
                {
                    GetChildGameObject("VirtualCAKE/GameLabels/LabelSubtitle/PowerUpInfo").Map((x) => x.SetActive(false));
                }
            }

            global::Bingo.SFX.BingoSFX.PlayWinBingo();
        }

        protected override void LaunchCampaign(bool imWinner = true)
        {
            base.LaunchCampaign(true);
        }
    }

    public class PopupBingo75EndGameWinnerHocus75 : PopupBingo75EndGameWinner
    {
        public override void Init(long prize, string currency, bool specialRound, Bingo75PlayerPowerUpGame powerUpGame = null)
        {
            // Winner popup for the HOCUS tiers; it uses the same group naming as the loser loop,
            // and each group also carries the prize and currency icon.
            var virtualNormal = GetChildGameObject("VirtualNormalRound");

            if (virtualNormal != null)
            {
                virtualNormal.SetActive(powerUpGame == null);
                GetChildLabel("VirtualNormalRound/GameLabels/LabelSubtitle").text = "+" + prize.ToStringLocale();
                GetChildSprite("VirtualNormalRound/GameLabels/LabelSubtitle/SpritePrizeCurrency").SetSprite(currency == "COINS" ? "iconCoin" : "iconCredits");
            }

            for (var i = 0; i < 3; i++)
            {
                var hocusIndex = "HOCUS_T{0}".Fmt((i + 1).ToString());
                var virtualName = "Virtual_{0}".Fmt(hocusIndex);
                var virtualHocus = GetChildGameObject(virtualName);

                if (virtualHocus != null)
                {
                    // Only the tier matching the Uid is visible, but every existing tier group
                    // gets the prize text and icon.
                    virtualHocus.SetActive(powerUpGame != null && powerUpGame.Uid == hocusIndex);
                    GetChildLabel("{0}/GameLabels/LabelSubtitle".Fmt(virtualName)).text = "+" + prize.ToStringLocale();
                    GetChildSprite("{0}/GameLabels/LabelSubtitle/SpritePrizeCurrency".Fmt(virtualName)).SetSprite(currency == "COINS" ? "iconCoin" : "iconCredits");

                    if (powerUpGame != null)
                    {
                        GetChildLabel("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelNumberItems".Fmt(virtualName)).text = "{0}/{1}".Fmt(powerUpGame.AmountOfEventsAchieved, powerUpGame.AmountOfEvents);
                        // Same gating as the loser popup: "+0" and a hidden label until achieved
                        // reaches the total.
                        GetChildLabel("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue".Fmt(virtualName)).text = "+{0}".Fmt(powerUpGame.AmountOfEventsAchieved < powerUpGame.AmountOfEvents ? 0 : powerUpGame.PrizeCurrencyAmount);
                        GetChildSprite("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue/SpritePowerUpCurrency".Fmt(virtualName)).SetSprite(powerUpGame.PrizeCurrencyType == "COINS" ? "iconCoin" :  "iconCredits" );
                        GetChildLabel("{0}/GameLabels/LabelSubtitle/PowerUpInfo/LabelPrizeValue".Fmt(virtualName)).SetActive(powerUpGame.AmountOfEventsAchieved >= powerUpGame.AmountOfEvents);
                    }
                    else
                    {
                        GetChildGameObject("{0}/GameLabels/LabelSubtitle/PowerUpInfo".Fmt(virtualName)).SetActive(false);
                    }
                }
            }

            global::Bingo.SFX.BingoSFX.PlayWinBingo();
        }

        protected override void LaunchCampaign(bool imWinner = true)
        {
            base.LaunchCampaign(true);
        }
    }
}
