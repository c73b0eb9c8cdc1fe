namespace TaldaRio.IOC
{
    /// <summary>
    /// Default context for all Dependencies if context is unspecified.
    /// </summary>
    public class IDefaultContext : IDependencyContext
    {
    }
}
