using System;

namespace TaldaRio.IOC
{
    /// <summary>
    ///     Service Decorator that allows a services interface to control how it can be implemented. Adds the following
    ///     constraints:
    ///     - All Service interfaces MUST define the ServiceAttribute decorator with a Service Bridge if the service exists
    ///     in any other assemblies than TaldaRio.
    ///     - All Service interfaces MUST exist as it's own .cs file in the IOC/Services/ folder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class ServiceAttribute : Attribute
    {
        public readonly Type[] Dependencies;
        public readonly Type NullService;
        public readonly Type ServiceBridge;

        /// <summary>
        /// Bridge-only form: no null service and null rather than empty dependencies.
        /// </summary>
        public ServiceAttribute(Type serviceBridge)
        {
            ServiceBridge = serviceBridge;
            NullService = null;
            Dependencies = null;
        }

        /// <summary>
        /// With no dependencies passed, params gives an empty array rather than null.
        /// </summary>
        public ServiceAttribute(Type serviceBridge, Type nullService, params Type[] dependencies)
        {
            ServiceBridge = serviceBridge;
            NullService = nullService;
            Dependencies = dependencies;
        }
    }
}
