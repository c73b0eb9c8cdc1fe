/*
 * A button that, when touched, asks the game client to mark the player manually absent.
 */
using TaldaRio;

public class WidgetButtonAway : Button {
    protected override void OnAwake()
    {
        base.OnAwake();
        OnTouched = delegate(Button button)
                    {
                        gameClient.RequestManualAbsent(true);
                    };
    }
}
