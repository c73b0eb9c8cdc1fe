using System;

namespace TaldaRio.IOC
{
    /// <summary>
    ///     Decorate a service (partial) implementation to qualify it. Key provided should be significant, but short.
    ///     See ServiceAttribute(...)
    ///     Multiple qualifiers can be provided.
    ///     <code>
    /// 		[ServiceQualifier("test", "postsend")]
    /// 	</code>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class ServiceQualifierAttribute : Attribute
    {
        public readonly int QualifierHashCode;

        /// <summary>
        /// Qualifiers combine by XOR, so order does not matter, and a repeated qualifier cancels
        /// itself out.
        /// </summary>
        public ServiceQualifierAttribute(params object[] qualifiers)
        {
            if (qualifiers != null)
            {
                foreach (var obj in qualifiers)
                {
                    if (obj is string)
                    {
                        // Strings are lowercased first, so "Test" and "test" qualify the same.
                        QualifierHashCode ^= ((string)obj).ToLower().GetHashCode();
                    }
                    
                    // Only strings and Types count; other objects are ignored.
                    if (obj is Type)
                    {
                        QualifierHashCode ^= ((Type)obj).AssemblyQualifiedName.GetHashCode();
                    }
                }
            }
        }

        /// <summary>
        /// String-only shortcut that yields the same hash as the attribute form with the same
        /// strings.
        /// </summary>
        public static ServiceQualifierAttribute Qualify(params string[] qualifiers)
        {
            return new ServiceQualifierAttribute(qualifiers);
        }
    }
}
