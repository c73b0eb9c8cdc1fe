namespace TaldaRio.Profiling
{
    /// <summary>
    /// A stat the ScriptProfiler can time; found by reflection.
    /// </summary>
    public interface IStat { }

    /// <summary>
    /// A group of stats that is enabled or disabled as one.
    /// </summary>
    public interface IStatGroup { }

    /// <summary>
    /// A stat definition; its type argument is the group its stats belong to.
    /// </summary>
    public interface IStatDefinition<TStatGroup> : IStat where TStatGroup : IStatGroup { }
}
