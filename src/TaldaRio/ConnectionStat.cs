/*
 * Declares empty marker types for connection statistics and bit tests on DisconnectionFlag.
 */
using TaldaRio.Profiling;

namespace TaldaRio
{
    public class ConnectionStatGroup : IStatGroup
	{
	}

	public abstract class ConnectionStatDefinition<TConnectionStatGroup> : IStatDefinition<TConnectionStatGroup>
		where TConnectionStatGroup : ConnectionStatGroup
	{

	}

	public abstract class ConnectionStat : ConnectionStatDefinition<ConnectionStatGroup>
	{

	}

    public static class DisconnectionFlagExtensions
    {
        /// <summary>
        /// Each test masks one flag and checks that all of its bits are set. For example, GoToLogin
        /// | ClearToken gives true here and for ClearToken, but false for SfsOnly.
        /// </summary>
        public static bool GoToLogin(this DisconnectionFlag flag)
        {
            const DisconnectionFlag MASK = DisconnectionFlag.GoToLogin;
            return (flag & MASK) == MASK;
        }

        public static bool ClearToken(this DisconnectionFlag flag)
        {
            const DisconnectionFlag MASK = DisconnectionFlag.ClearToken;
            return (flag & MASK) == MASK;
        }

        public static bool SfsOnly(this DisconnectionFlag flag)
        {
            const DisconnectionFlag MASK = DisconnectionFlag.SfsOnly;
            return (flag & MASK) == MASK;
        }
    }
}
