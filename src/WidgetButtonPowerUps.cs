/*
 * A button that, on touch, opens the store webview popup, initialised with null and false.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Scripts.Popups;

public class WidgetButtonPowerUps : Button {
    protected override void OnStart()
    {
        base.OnStart();

        OnTouched = delegate
        {
            PopupWebview.OpenWebview<PopupStoreWebview>(p => p.Init(null, false));
        };
    }
}
