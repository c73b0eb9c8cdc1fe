/*
 * Declares a runnable job contract and a parameterless job delegate.
 */
namespace TaldaRio.Jobs
{
    public delegate void AsyncJobDelegate();

    public interface IAsyncJob
    {
        void Run();
    }
}
