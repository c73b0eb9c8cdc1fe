using Sfs2X.Entities.Data;
using TaldaRio;

/// <summary>
/// Body of a generic campaign: its title, its picture and its banner, downloaded from the urls the
/// campaign gives; touching the banner accepts the campaign.
/// </summary>
public class CampaignGenericWidget : Widget
{
    public void Init(ISFSObject campaign, string title, string imageUrl, string bannerUrl)
    {
        GetChildLabel("LabelTitle").text = title;

        if (!string.IsNullOrEmpty(imageUrl))
        {
            DownloadImage(imageUrl, GetChildGameObject("Image"));
        }
        DownloadImage(bannerUrl, GetChildGameObject("Banner"));

        GetChildButton("ButtonBanner").OnTouched = _ => GetComponentInParent<PopupCampaign>().Close(true);
    }
}
