/*
 * Help popup that fits a webview to the "VirtualBounds" child. It loads the address built from a
 * locale entry and the room name, then makes the popup and webview visible.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupBingo75WebviewHelp : PopupWebview
{
    /// <summary>
    /// A locale key, not an address; Locales.Get combines it with the room name to produce the URL.
    /// </summary>
    const string HelpUrl = "Bingo75GameScene.Buy.Help.URL";
    
    public void Init(string roomName)
    {
        this.boundsBox = GetChildSprite("VirtualBounds").transform;

        ConfigurePopupSettings(true, true, true, (p) => { });

        ConfigureWidgetWebview(boundsBox, true, false);

        string url = Singleton<Locales, SingletonNoFeatures>.Instance.Get(HelpUrl, roomName);

        widgetWebview.LoadUrl(url);

        this.SetVisible(true);
        widgetWebview.Visible = true;
    }

    protected override void OnScreenSizeChanged()
    {
    }
}
