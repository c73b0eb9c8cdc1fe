using System.Collections.Generic;
using TaldaRio;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Shows up to one DailyGiftWidget per configured benefit, with a title chosen by the reward type.
/// </summary>
public class PopupDailyGift : Popup
{

    // Possible items to show on the animation
    private List<DailyGiftWidget> itemsToShow;
    // List of Benefits from configuration
    private List<Benefit> benefits;

    private tk2dTextMesh titleLabel;

    protected override void OnAwake(){
        base.OnAwake();
        this.itemsToShow = this.GetAllChildrenWidget<DailyGiftWidget>(this.gameObject);
        this.titleLabel = GetChildLabel("LabelTitle");

        GetChildButton("ButtonClose").OnTouched = (_) =>
        {
            Close();
        };
    }

    /// <summary>
    /// A reward type not listed in the switch leaves the title at its prefab text.
    /// </summary>
    public void Init(ISFSArray _benefits, DailyGiftWidget.RewardType type){
        switch(type){
            case DailyGiftWidget.RewardType.FBLogin:
                this.titleLabel.text = Locales.Instance.Get("PopupDailyGift.FbLogin");
                break;
            case DailyGiftWidget.RewardType.InviteFriends:
                this.titleLabel.text = Locales.Instance.Get("PopupDailyGift.InviteFriends");
                break;
            case DailyGiftWidget.RewardType.LoginGoogle:
                this.titleLabel.text = Locales.Instance.Get("PopupDailyGift.LoginGoogle");
                break;
            case DailyGiftWidget.RewardType.Permissions:
                this.titleLabel.text = Locales.Instance.Get("PopupDailyGift.Permissions");
                break;
            case DailyGiftWidget.RewardType.Share:
                this.titleLabel.text = Locales.Instance.Get("PopupDailyGift.Share");
                break;
            case DailyGiftWidget.RewardType.Video: 
                this.titleLabel.text = Locales.Instance.Get("PopupDailyGift.Video");
                break;
        }

        // We create a wrapper to ease the work with Benefit
        this.benefits = SFSObjectWrapper<Benefit>.CreateFromArray(_benefits);
        // Sync the data from what is on the configuration with the behaviour to show it.
        for (int i = 0; i < this.itemsToShow.Count; i++) {
            // If exists we init it
            if(this.benefits.Count > i){
                // Extra widgets beyond the benefit count are left uninitialised, and extra
                // benefits beyond the widget count are not shown.
                this.itemsToShow[i].Init(this.benefits[i], type);
            }
            // else is not necessary to init what we don't have on the configuration.
        }
    }

}
