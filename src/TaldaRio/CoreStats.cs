/*
 * Declares empty marker types for download profiling stats: a stat group, a generic definition
 * bound to it, and three concrete stats.
 */
using TaldaRio.Profiling;

namespace TaldaRio {
	public class DownloadStatGroup : IStatGroup { }
	public abstract class DownloadStatDefinition<TDownloadStatGroup> : IStatDefinition<TDownloadStatGroup> where TDownloadStatGroup : DownloadStatGroup { }
	public abstract class DownloadStat : DownloadStatDefinition<DownloadStatGroup> {}

	public class DownloadImageStat : DownloadStat { }
	public class DownloadImageIdleStat : DownloadStat { }
	public class LoadFileFromDiskStat : DownloadStat { }
}
