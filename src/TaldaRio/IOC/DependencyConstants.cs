using System.Reflection;

namespace TaldaRio.IOC
{
    public static class DependencyConstants
    {
        /// <summary>
        /// The members searched for injection points: instance ones, public or not.
        /// </summary>
        public const BindingFlags INJECTION_BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    }
}
