using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio;
using UnityEngine;

/// <summary>
/// Body of a generic campaign: its title, its picture and its banner. PostInit downloads the
/// pictures (the popup may still be inactive); once IsReady, CanShow tells whether the banner
/// arrived, and OnReady puts the pictures on their "Image" and "Banner" children, where touching
/// the banner accepts the campaign.
/// </summary>
public class CampaignGenericWidget : Widget
{
    public bool IsReady { get { return pendingDownloads == 0; } }
    public bool CanShow { get; private set; }

    [SerializeField] tk2dTextMesh labelTitle;
    [SerializeField] Button buttonBanner;

    readonly Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();
    string imageUrl;
    string bannerUrl;
    int pendingDownloads;

    public void Init(ISFSObject campaign, string title, string imageUrl, string bannerUrl)
    {
        labelTitle.text = title;
        this.imageUrl = imageUrl;
        this.bannerUrl = bannerUrl;
    }

    public void PostInit()
    {
        if (!string.IsNullOrEmpty(imageUrl))
        {
            Download(imageUrl, "Image");
        }
        Download(bannerUrl, "Banner");
    }

    void Download(string url, string holder)
    {
        pendingDownloads++;
        GameController.GetInstance().DownloadController.DownloadImage(url, DownloadController.CacheType.ExpireTime, 3600, (success, texture) =>
        {
            if (success && texture != null)
            {
                pictures[holder] = texture;
            }
            if (holder == "Banner")
            {
                CanShow = success && texture != null;
            }
            pendingDownloads--;
        });
    }

    public void OnReady()
    {
        foreach (KeyValuePair<string, Texture2D> picture in pictures)
        {
            GameObject holder = GetChildGameObject(picture.Key);
            RenderUtils.ConvertToQuadMesh(holder);
            RenderUtils.CreateSpriteFromTexture(picture.Value, holder.GetComponent<Renderer>());
        }
        buttonBanner.OnTouched = _ => GetComponentInParent<PopupCampaign>().Close(true);
    }
}
