namespace TaldaRio
{
    /// <summary>
    /// The third-party SDK integrations the player can switch on and off (IntegrationSettings).
    /// </summary>
    public enum IntegrationType
    {
        DeltaDNA
    }
}
