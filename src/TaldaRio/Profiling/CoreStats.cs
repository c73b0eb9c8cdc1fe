namespace TaldaRio.Profiling
{
    using TaldaRio.Helpers.CrossPlatform;

    /// <summary>
    /// Core Stat Group
    /// </summary>
    public class CoreStatGroup : IStatGroup { }

    /// <summary>
    /// Core Stat Definition
    /// </summary>
    public abstract class CoreStatDefinition<TCoreStatGroup> : IStatDefinition<TCoreStatGroup>
        where TCoreStatGroup : CoreStatGroup
    { }

    /// <summary>
    /// Marker class for core stat
    /// </summary>
    public abstract class CoreStat : CoreStatDefinition<CoreStatGroup> { }

    /// <summary>
    /// Startup
    /// </summary>
    public class StartupStat : CoreStat { }

    /// <summary>
    /// Startup Scene
    /// </summary>
    public class StartupSceneStat : CoreStat { }

    /// <summary>
    /// Startup To Entry
    /// </summary>
    public class StartupToEntryStat : CoreStat { }

    /// <summary>
    /// Entry Scene
    /// </summary>
    public class EntrySceneStat : CoreStat { }

    /// <summary>
    /// Entry To Lobby
    /// </summary>
    public class EntryToLobbyOrGameStat : CoreStat { }

    /// <summary>
    /// Entry - Preload
    /// </summary>
    public class EntryPreloadStat : CoreStat { }

    /// <summary>
    /// Entry - Tasks
    /// </summary>
    public class EntryTasksStat : CoreStat { }

    /// <summary>
    /// Entry - Awake
    /// </summary>
    public class EntryAwakeStat : CoreStat { }

    /// <summary>
    /// Entry - Autologin
    /// </summary>
    public class EntryAutoLoginStat : CoreStat { }
}
