/*
 * Declares a Twitter entity that can rewrite text and expose a remote resource.
 */
namespace TaldaRio.Model.Twitter
{
    public interface ITwitterEntity
    {
        string Replace(string original);

        bool IsValid();

        string GetRemoteResource();
    }
}
