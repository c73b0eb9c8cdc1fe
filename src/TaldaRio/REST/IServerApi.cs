namespace TaldaRio.REST
{
    /// <summary>
    /// Marker for the REST API groups (account, get, post...).
    /// </summary>
    public interface IServerApi
    {
    }
}
