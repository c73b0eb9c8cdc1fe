namespace TaldaRio.IOC
{
    /// <summary>
    /// Marker for the contexts dependencies are bound in.
    /// </summary>
    public interface IDependencyContext
    {
    }
}
