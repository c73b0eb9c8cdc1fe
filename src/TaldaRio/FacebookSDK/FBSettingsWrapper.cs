namespace TaldaRio.FacebookSDK
{
    /// <summary>
    /// The Facebook SDK options the game initialises FB with.
    /// </summary>
    public static class FBSettingsWrapper
    {
        public static bool Cookie { get { return true; } }
        public static bool Logging { get { return true; } }
        public static bool Status { get { return true; } }
        public static bool Xfbml { get { return false; } }
        public static bool FrictionlessRequests { get { return true; } }
    }
}
