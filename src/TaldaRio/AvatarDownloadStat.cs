
/*
 * Profiler stat type used to time avatar downloads.
 */
namespace TaldaRio
{
    public class AvatarDownloadStat : DownloadStat
    {
        public AvatarDownloadStat()
        {
        }
    }
}
