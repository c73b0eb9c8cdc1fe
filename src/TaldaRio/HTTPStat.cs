/*
 * Marker types that file HTTP get, post and bundle stats under one profiling group, HTTPStatGroup,
 * through the generic definition base.
 */
using TaldaRio.Profiling;

namespace TaldaRio
{
    public class HTTPStatGroup : IStatGroup { }

    public abstract class HTTPStatDefinition<THTTPStatGroup> : IStatDefinition<THTTPStatGroup> where THTTPStatGroup : HTTPStatGroup
    { }

    public abstract class HTTPStat : HTTPStatDefinition<HTTPStatGroup>
    { }

    public class HTTPGetStat : HTTPStat
    { }

    public class HTTPPostStat : HTTPStat
    { }

    public class HTTPBundleStat : HTTPStat
    { }
}
