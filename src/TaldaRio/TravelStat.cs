/*
 * Empty marker types that tie travel statistics to the profiling interfaces, with one stat type
 * for each of the initial, main and final travel stages.
 */
using TaldaRio.Profiling;

namespace TaldaRio
{
    public class TravelStatGroup : IStatGroup
    {
    }

    /// <summary>
    /// The constraint allows only TravelStatGroup or its subclasses as the group type.
    /// </summary>
    public abstract class BaseTravelStatDefinition<TTravelStatGroup> : IStatDefinition<TTravelStatGroup>
        where TTravelStatGroup : TravelStatGroup
    {
    }

    public abstract class BaseTravelStat : BaseTravelStatDefinition<TravelStatGroup>
    {
    }

    public class TravelStat : BaseTravelStat
    {
    }

    public class TravelStatInitial : TravelStat
    {
    }

    public class TravelStatMain : TravelStat
    {
    }

    public class TravelStatFinal : TravelStat
    {
    }
}
