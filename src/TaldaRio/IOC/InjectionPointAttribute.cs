using System;

namespace TaldaRio.IOC
{
    /// <summary>
    ///     Decorate class fields with InjectionPoint attribute to have them processed by the fast ServiceInjector class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property)]
    public class InjectionPointAttribute : Attribute
    {
    }
}
