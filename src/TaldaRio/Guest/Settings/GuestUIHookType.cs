namespace TaldaRio.Guest.Settings
{
    /// <summary>
    /// Marks a button to be restricted in guest mode, or an Activate component to fire off something in guest mode.
    /// </summary>
    public enum GuestUIHookType
    {
        /// <summary>
        /// ButtonRestricted is value 0, so a hook that is never set defaults to restricting its
        /// button.
        /// </summary>
        ButtonRestricted,
        // clicking on an object with this component will fire of an in game event.
        ActivateWidget
    }
}
