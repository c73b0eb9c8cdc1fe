/*
 * Defines the exceptions for service registration, resolution and injection. Each one carries no
 * extra state and only builds a message from the FullName of the types it is given. Every Type
 * argument must be non-null, because FullName is read while the message is built and a null throws
 * NullReferenceException before the base constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldaRio.IOC
{
	/// <summary>
	/// Thrown when an instance of a service could not be created.
	/// </summary>
	public class FailedToInstantiateService : Exception
	{
		/// <summary>
		/// The message names the service interface first and the implementation type second.
		/// </summary>
		public FailedToInstantiateService( Type serviceType, Type serviceImplType)
			: base(String.Format("Failed to instantiate Service '{0}' with implementation '{1}'", serviceType.FullName, serviceImplType.FullName))
		{}
	}

	/// <summary>
	/// Thrown when no instances of a service are in the service wrapper
	/// </summary>
	public class NothingInstantiated : Exception
	{
		/// <summary>
		/// The message reports an empty instance list for the given service type.
		/// </summary>
		public NothingInstantiated( Type serviceType )
			: base(String.Format("The instance list for '{0}' is empty", serviceType.FullName))
		{}
	}

    /// <summary>
    /// Thrown when a service wrapper instance has not been registered with a service
    /// </summary>
    public class WrapperNotRegistered : Exception
    {
        /// <summary>
        /// The format places the wrapper ({1}) before the service ({0}), so the argument order
        /// differs from the text order. The wrapper is formatted through its ToString, and a null
        /// wrapper prints as empty text.
        /// </summary>
        public WrapperNotRegistered( Type serviceType, object wrapperInstance )
            : base(String.Format("Wrapper '{1}' not registered for Service '{0}'", serviceType.FullName, wrapperInstance))
        {}
    }
	
	/// <summary>
	/// Thrown when no BindTo(...) or BindType(...) have been called on this service
	/// </summary>
	public class NotRegistered : Exception
	{
		/// <summary>
		/// The message covers a service with no binding at all, which is a different case from
		/// NotInjected.
		/// </summary>
		public NotRegistered( Type serviceType ) 
			: base(String.Format("Service '{0}' has not been registered", serviceType.FullName))
		{}
	}
	
	/// <summary>
	/// Thrown when the service has no concrete implementation bound to it, and no NullService property.
	/// </summary>
	public class NotInjected : Exception 
	{
		/// <summary>
		/// This is kept separate from NotRegistered: the message states that no implementation was
		/// injected and that the service has no NullService either.
		/// </summary>
		public NotInjected( Type serviceType ) 
			: base(String.Format("No service implementation has been injected for service '{0}' and the service does not provide a NullService.", serviceType.FullName))
		{}
	}

	/// <summary>
	/// Thrown when the qualifier is not present in the list of qualified services.
	/// </summary>
	public class NoInjectionForQualifier : Exception
	{
		/// <summary>
		/// The qualifier itself is not part of the message, only the service type.
		/// </summary>
		public NoInjectionForQualifier( Type serviceType )
			: base(String.Format("No service implementation has been injected for service '{0}' with the specfied qualifier.", serviceType.FullName))
		{}
	}
	
	public class AlreadyResolved : Exception 
	{
		/// <summary>
		/// The message reports that the service has already been resolved.
		/// </summary>
		public AlreadyResolved( Type serviceType ) 
			: base(String.Format("Service '{0}' has already been resolved", serviceType.FullName))
		{}
	}
	
	public class NotAssignable : Exception 
	{
		/// <summary>
		/// The implementation type comes first in the message and the expected service type second,
		/// which is the reverse of the parameter order.
		/// </summary>
		public NotAssignable( Type serviceType, Type serviceImplType )
			: base(String.Format("Service implementation '{0}' is not of type '{1}'", serviceImplType.FullName, serviceType.FullName) )
		{}
	}
	
	public class MissingServiceDecorator : Exception
	{
		/// <summary>
		/// The message reports a service interface that has no [Service] attribute.
		/// </summary>
		public MissingServiceDecorator( Type serviceType )
			: base( String.Format("Service '{0}' does not define a [Service] decorator", serviceType.FullName) )
		{}
	}
	
	public class MissingServiceBridge : Exception
	{
		/// <summary>
		/// The message reports a [Service] attribute that names no bridge class.
		/// </summary>
		public MissingServiceBridge( Type serviceType )
			: base( String.Format("Service '{0}' is missing a service bridge class in it's [Service] decorator", serviceType.FullName) )
		{}
	}
	
	public class InvalidInjectionPointsForBridge : Exception
	{
		/// <summary>
		/// The message requires exactly one injection point to the service.
		/// </summary>
		public InvalidInjectionPointsForBridge( Type serviceType )
			: base( String.Format("Service Bridge '{0}' must have 1 injection point to it's service", serviceType.FullName))
		{}
	}
	
	public class InvalidServiceBridge : Exception
	{
		/// <summary>
		/// This takes the bridge type, not the service type, and its message covers both cases: the
		/// bridge does not inherit from the service, or it does not inherit from
		/// ServiceBridge&lt;TService&gt;.
		/// </summary>
		public InvalidServiceBridge( Type serviceBridgeType )
			: base( String.Format ("Service Bridge '{0}' has been declared for a service it does not inherit from or it does not inherit from IOC.ServiceBridge<TService>", serviceBridgeType.FullName))
		{}
	}
	
	public class InvalidNullService : Exception
	{
		/// <summary>
		/// As in NotAssignable, the offending type (the null service) is printed before the
		/// expected service type.
		/// </summary>
		public InvalidNullService( Type serviceType, Type nullServiceType )
			: base( String.Format("Null Service '{0}' is not of type '{1}'", nullServiceType.FullName, serviceType.FullName))
		{}
	}
	
	public class NotAnInterface : Exception
	{
		/// <summary>
		/// The message reports an attempt to register a service type that is not an interface.
		/// </summary>
		public NotAnInterface( Type serviceType )
			: base( String.Format("Can not register a service that is not an interface: {0}", serviceType.FullName))
		{}
	}
	
	public class DuplicateService : Exception
	{
		/// <summary>
		/// The message reports a duplicate service type.
		/// </summary>
		public DuplicateService( Type duplicateType )
			: base( String.Format("Duplicate service detected for Type: {0}", duplicateType.FullName))
		{}
	}
	
	public class DuplicateServiceImplemenattion : Exception
	{
		/// <summary>
		/// The message lists three types in this order: the service, the new implementation, and
		/// the implementation already in use.
		/// </summary>
		public DuplicateServiceImplemenattion( Type serviceType, Type serviceImplType, Type duplicateType )
			: base( String.Format("Duplicate service implementation detected for service '{0}' with type '{1}'. Already using '{2}'", serviceType.FullName, serviceImplType.FullName, duplicateType.FullName))
		{}
	}
	
	public class DuplicateDependency : Exception
	{
		public DuplicateDependency( Type duplicateType )
			: base( String.Format("Duplicate dependency detected for Type: {0}", duplicateType.FullName))
		{}
	}
	
	public class CircularDependency : Exception
	{
		/// <summary>
		/// The trace is joined with " =&gt; ", so a trace of A, B, A prints as "A =&gt; B =&gt; A"
		/// using full names. An empty trace gives an empty string.
		/// </summary>
		public CircularDependency( Type serviceType, List<Type> typeTrace )
			: base ( String.Format("Circular dependency detected for '{0}' in dependency list '{1}'", serviceType.FullName, String.Join(" => ", typeTrace.Select<Type, string>(type=>type.FullName).ToArray() ) ) )
		{}
	}
	
	public class MissingInjectionPoints : Exception 
	{
		/// <summary>
		/// The missing services are joined with ", ", so the list [IFoo, IBar] prints as "IFoo,
		/// IBar" using full names.
		/// </summary>
		public MissingInjectionPoints( Type serviceImplType, List<Type> missingInjectionPoints )
			: base ( String.Format("Missing InjectionPoints detected for '{0}', declare injection points for the following services: {1}", serviceImplType.FullName, String.Join(", ", missingInjectionPoints.Select<Type,string>( typ => typ.FullName ).ToArray() ) ))
		{}
	}
	
	public class MissingInjectionPoint : Exception 
	{
		/// <summary>
		/// This is the single-type form of MissingInjectionPoints.
		/// </summary>
		public MissingInjectionPoint( Type serviceImplType, Type missingInjectionPoint )
			: base ( String.Format("Missing InjectionPoint detected for '{0}', declare a valid injection point for {1}", serviceImplType.FullName, missingInjectionPoint.FullName ) )
		{}
	}
	
	public class MissingDependency : Exception 
	{
		/// <summary>
		/// The message reports a type that is not registered, found while the dependency map is
		/// being checked.
		/// </summary>
		public MissingDependency( Type missingType )
			: base( String.Format("Failed to verify dependency map because Type '{0}' is not registered", missingType.FullName) )
		{}
	}
}
