/*
 * Declares typed lookup of server properties with a caller-supplied fallback value.
 */
namespace TaldaRio.Properties
{
    public interface IServerProperties
    {
        T Get<T>(string key, T defaultValue);
    }

    internal delegate void SuccessHandler(bool success);
}
