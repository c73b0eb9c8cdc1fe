namespace TaldaRio
{
    /// <summary>
    /// Android key codes (android.view.KeyEvent) that web views report to the game.
    /// </summary>
    public static class AndroidKeyCodes
    {
        public const int KEYCODE_BACK = 4;
    }
}
