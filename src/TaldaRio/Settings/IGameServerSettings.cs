namespace TaldaRio.Settings
{
    /// <summary>
    /// The game-specific settings group under the "game" key.
    /// </summary>
    public interface IGameServerSettings : ISettingsGroup
    {
    }

    /// <summary>
    /// Settings manager whose settings belong to the logged user.
    /// </summary>
    public interface IUserSettingsManager : ISettingsManager
    {
    }
}
