/*
 * Shows a popup for one received gift benefit. OnAwake caches the description label, item sprite
 * and accept button, which only closes the popup. Init fills the label and sprite according to the
 * benefit's Description. Coins and credits show a localized currency name, then the value on a
 * second line, with a fixed sprite. An item shows its title and downloads its store graphic into
 * the sprite's object. Any other description leaves the label and sprite unchanged.
 */
using TaldaRio;
using UnityEngine;

public class PopupDailyGiftReceived : Popup
{
    private tk2dTextMesh labelDescription;
    private tk2dSprite spriteItem;
    private Button acceptButton;
    private int itemId;

    protected override void OnAwake(){
        base.OnAwake();
        this.labelDescription = GetChildLabel("LabelDescription");
        this.spriteItem = GetChildSprite("Item");

        this.acceptButton = GetChildButton("ButtonAccept");
        this.acceptButton.OnTouched = (_) =>
        {
            Close();
        };

    }

    public void Init(Benefit benefit, DailyGiftWidget.RewardType typeOfReward){
        
        switch(benefit.Description){
            case Benefit.BenefitDesc.LobbyCoins:
                // For example, a coins benefit with value 500 shows the localized coins name, a
                // line break, then 500.
                this.labelDescription.text = Locales.Instance.Get("Generic.Currency.Coins") + "\n" + benefit.GetValue().ToString();
		        this.spriteItem.SetSprite("coins");
                break;
            case Benefit.BenefitDesc.LobbyCredits:
                this.labelDescription.text = Locales.Instance.Get("Generic.Currency.Credits") + "\n" + benefit.GetValue().ToString();
		        this.spriteItem.SetSprite("credits");
                break;
            case Benefit.BenefitDesc.LobbyItem:
                Item item = benefit.GetValue() as Item;
                this.labelDescription.text = item.Title;
                // Download the image from the url as it is done on the adventure inventory.
                this.DownloadImage(
                    item.StoreGraphic, 
                    this.spriteItem.gameObject,
                    DownloadController.CacheType.ExpireTime, 
                    null,
                    new Vector2(),
                    (result, go) => {
                    }
                );
                break;
        }
    }	
}
