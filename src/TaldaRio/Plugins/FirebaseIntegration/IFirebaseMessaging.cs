namespace TaldaRio.Plugins.FirebaseIntegration
{
    /// <summary>
    /// Firebase push messaging feature.
    /// </summary>
    public interface IFirebaseMessaging
    {
    }
}
