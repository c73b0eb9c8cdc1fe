/*
 * Builds arbitrary objects with Activator.CreateInstance and passes each one to the wrapped
 * injector's ResolveInjectionPoints. Their pre-construct methods, injection points and
 * post-construct methods are then handled as they are for services.
 */
using System;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio.IOC
{
	public class DependencyInstancer
	{
		private DependencyInjector injector;

		private DependencyInstancer(DependencyInjector injector)
		{
			this.injector = injector;
		}

		public static DependencyInstancer Create(DependencyInjector injector)
		{
			if (injector == null)
				throw new ArgumentNullException("Can not create a DependencyInstancer without a valid DependencyInjector!");
			return new DependencyInstancer(injector);
		}

		public object CreateInstance(Type type)
		{
			return ResolveInjectionPoints(Activator.CreateInstance(type));
		}

		public object CreateInstance(string typeFullName)
		{
			// The name goes through the injector's redirects before the type is looked up.
			return ResolveInjectionPoints(Activator.CreateInstance(injector.ResolveType(typeFullName)));
		}

		public T CreateInstance<T>()
		{
			return (T)ResolveInjectionPoints(Activator.CreateInstance<T>());
		}

		public object CreateInstance(Type type, params object[] args)
		{
			return ResolveInjectionPoints(Activator.CreateInstance(type, args));
		}

		public object CreateInstance(string typeFullName, params object[] args)
		{
			return ResolveInjectionPoints(Activator.CreateInstance(injector.ResolveType(typeFullName), args));
		}

		public object ResolveInjectionPoints(object instance)
		{
			// No required-dependency list is passed, so MissingInjectionPoints is never raised
			// here. Any injection point whose service cannot be resolved still throws from
			// Resolve.
			return injector.ResolveInjectionPoints(instance);
		}
	}
}
