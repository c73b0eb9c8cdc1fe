using System;

namespace TaldaRio.IOC
{
    /// <summary>
    ///     Decorate a method with PostConstruct attribute to mark it for the service construction step.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PostConstructAttribute : Attribute
    {
    }
}
