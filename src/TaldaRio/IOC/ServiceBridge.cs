using TaldaRio.Extensions;

namespace TaldaRio.IOC
{
	/// <summary>
	/// Provides name and parent access to Service bridging.
	/// </summary>
	public interface IServiceBridge {}
	
	/// <summary>
	///     Used to "bridge" services over assemblies. If not declared, the ServiceInjector will assume the
	/// 	service's parent assembly is TaldaRio. For example, IServices inside the game's algorithm's assembly
	///		should have a service bridge so the MockAlgorithm can bind to it.
	/// </summary>
	public class ServiceBridge<TService> : IServiceBridge where TService : class
	{
		/// <summary>
		/// Filled by the injector through the InjectionPoint marker; the setter is private, so
		/// subclasses can read it but not replace it.
		/// </summary>
		[InjectionPoint] protected TService Bridge { get; private set; }
	}
}
