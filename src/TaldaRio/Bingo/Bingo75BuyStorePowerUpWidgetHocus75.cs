/*
 * A variant of the card-buying power-up button that also shows the prize amount, a coin or credits
 * icon, and three item sprites with their localized names. All of these are refreshed after the
 * base labels whenever the power-up changes.
 */
using TaldaRio.Extensions;

namespace TaldaRio.Bingo
{
    internal class Bingo75BuyStorePowerUpWidgetHocus75 : Bingo75BuyStorePowerUpWidget
    {
        #region Fields

        private tk2dTextMesh labelPrizeValue;
        private tk2dSprite spritePrizeCurrency;
        private tk2dSprite[] spriteItems;
        private tk2dTextMesh labelNamesItems;

        #endregion

        #region Methods

        #region Unity

        protected override void OnAwake()
        {
            base.OnAwake();

            // Cache references
            labelPrizeValue = GetChildLabel("LabelPrizeValue");
            spritePrizeCurrency = GetChildSprite("SpritePrizeCurrency");
            labelNamesItems = GetChildLabel("LabelNamesItems");
            // Exactly three slots; the item sprite names are numbered from this array's length.
            spriteItems = new tk2dSprite[3]
            {
                GetChildSprite("SpriteItem1"),
                GetChildSprite("SpriteItem2"),
                GetChildSprite("SpriteItem3")
            };
        }

        #endregion

        protected override void ChangePowerUp(Bingo75PlayerPowerUp playerPowerUp)
        {
            base.ChangePowerUp(playerPowerUp);

            labelPrizeValue.text = playerPowerUp.PrizeCurrencyAmount.ToStringLocale();
            // Only the exact string "COINS" shows the coin icon; any other value shows the credits
            // icon.
            spritePrizeCurrency.SetSprite(playerPowerUp.PrizeCurrencyType == "COINS" ? "iconCoin" : "iconCredits");

            for (int i = 0; i < spriteItems.Length; i++)
            {
                // Example: Uid "x" gives sprites "BoosterItem-x_1" through "BoosterItem-x_3".
                spriteItems[i].SetSprite("BoosterItem-" + playerPowerUp.Uid + "_" + (i + 1));
            }

            // The localization key includes the Uid, so each power-up needs its own Items entry.
            labelNamesItems.text = Locales.Instance.Get($"Bingo75GameScene.PowerUp.Hocus75.{playerPowerUp.Uid}.Items");
        }

        #endregion
    }
}
