/*
 * Serializable, hashable pairing of a service class name with its implementation class name, both
 * defaulting to empty strings.
 */
namespace TaldaRio.IOC
{
    using System;
    using TaldaRio.Extensions;

    [Serializable]
    public class DependencyServiceInjection : Hashable
    {
        [HashableField("service_class_name", "")]
        public string ServiceClassName = string.Empty;

        [HashableField("impl_class_name", "")]
        public string ImplementationClassName = string.Empty;

        public override bool Equals(object other)
        {
            return Equals(other as DependencyServiceInjection);
        }

        /// <summary>
        /// Only the service name counts, compared ignoring case; two entries that differ just in
        /// implementation name are equal.
        /// </summary>
        public bool Equals(DependencyServiceInjection other)
        {
            return other != null && other.ServiceClassName.EqualsIgnoreCase(ServiceClassName);
        }

        public override int GetHashCode()
        {
            return ServiceClassName.GetHashCode();
        }
    }
}
