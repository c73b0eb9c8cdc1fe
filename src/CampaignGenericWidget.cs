using Sfs2X.Entities.Data;
using TaldaRio;

/// <summary>
/// Body of a generic campaign: its title, its picture and its banner. PostInit downloads the
/// pictures; once IsReady, CanShow tells whether the banner arrived, and OnReady shows the body,
/// where touching the banner accepts the campaign.
/// </summary>
public class CampaignGenericWidget : Widget
{
    public bool IsReady { get { return pendingDownloads == 0; } }
    public bool CanShow { get; private set; }

    string imageUrl;
    string bannerUrl;
    int pendingDownloads;

    public void Init(ISFSObject campaign, string title, string imageUrl, string bannerUrl)
    {
        GetChildLabel("LabelTitle").text = title;
        this.imageUrl = imageUrl;
        this.bannerUrl = bannerUrl;
        gameObject.SetActive(false);
    }

    public void PostInit()
    {
        pendingDownloads = string.IsNullOrEmpty(imageUrl) ? 1 : 2;
        if (!string.IsNullOrEmpty(imageUrl))
        {
            DownloadImage(imageUrl, GetChildGameObject("Image"), OnCompleted: (success, image) => pendingDownloads--);
        }
        DownloadImage(bannerUrl, GetChildGameObject("Banner"), OnCompleted: (success, banner) =>
        {
            CanShow = success;
            pendingDownloads--;
        });
    }

    public void OnReady()
    {
        gameObject.SetActive(true);
        GetChildButton("ButtonBanner").OnTouched = _ => GetComponentInParent<PopupCampaign>().Close(true);
    }
}
