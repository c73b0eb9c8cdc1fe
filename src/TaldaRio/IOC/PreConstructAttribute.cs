using System;

namespace TaldaRio.IOC
{
    /// <summary>
    ///     Decorate a method with PreConstruct attribute to mark it for the service construction step.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PreConstructAttribute : Attribute
    {
    }
}
