/*
 * Maps service interfaces to implementation classes and hands out bridge objects instead of the
 * implementations themselves. Register records an interface together with the dependencies its
 * ServiceAttribute declares. Inject binds an implementation to a key built from the interface hash
 * and an optional qualifier hash. Resolve builds the implementation once per key, fills its
 * injection points through further Resolve calls, and points the key's bridge at it. Wrappers
 * stack on a per-key linked list whose head is what the bridge targets, so anyone holding a bridge
 * sees later pushes and removals. Reflection caches are static and shared by all injectors; all
 * other state belongs to one injector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;
using TaldaRio.Events;

namespace TaldaRio.IOC
{
	public class DependencyInjector : IEventManager
	{
		//==================================================================================================================
		// Private.
		//==================================================================================================================

		private static Dictionary<Type, List<Type>> _rootDependencyCache = new Dictionary<Type, List<Type>>();
		/// <summary>
		/// Static, so the member lists gathered for a type are shared by every injector and never
		/// dropped. The lists are handed directly to callers, who must not modify them.
		/// </summary>
		private static Dictionary<Type, List<MemberInfo>> _memberCache = new Dictionary<Type, List<MemberInfo>>();
		/// <summary>
		/// Maps implementation type, then service type, to the injection points on that
		/// implementation whose member type is exactly the service type. Empty results are cached
		/// as well.
		/// </summary>
		private static Dictionary<Type, Dictionary<Type, List<Pair<Type, MemberInfo>>>> _injectionForServiceCache = new Dictionary<Type, Dictionary<Type, List<Pair<Type, MemberInfo>>>>();
		/// <summary>
		/// Kept per injector and keyed by hash pair, so the first implementation class resolved
		/// for a key is reused by later resolves of this injector only.
		/// </summary>
		private Dictionary<Pair<int, int>, Type> _serviceImplementationClassCache = new Dictionary<Pair<int, int>, Type>();

		/// <summary>
		/// The value list comes from CollectRootDependencies and is the same list object held in
		/// the static dependency cache.
		/// </summary>
		private Dictionary<Type, List<Type>> services = new Dictionary<Type, List<Type>>();		// <ServiceType, ServiceDependencies>
		private Dictionary<Pair<int, int>, Type> injections = new Dictionary<Pair<int, int>, Type>();		// <ServiceHash, ImplementationClassType>
		private Dictionary<string, string> classRedirects = new Dictionary<string, string>();		// <OldClassName, NewClassName>
		/// <summary>
		/// First is the single injection point on the bridge object and Second is the bridge object
		/// itself. Resolve always returns Second, and RefreshServiceBridge writes the current
		/// implementation into First on Second.
		/// </summary>
		private Dictionary<Pair<int, int>, PairMutable<MemberInfo, object>> brigdes = new Dictionary<Pair<int, int>, PairMutable<MemberInfo, object>>();                  // <ServiceHash, BridgeInjectionPoint>
		/// <summary>
		/// The head is the outermost wrapper and the tail is the original implementation, because
		/// each new instance is added with AddFirst. Example: a resolve gives [impl], and two
		/// pushes give [W2, W1, impl] with the bridge targeting W2.
		/// </summary>
		private Dictionary<Pair<int, int>, LinkedList<object>> instances = new Dictionary<Pair<int, int>, LinkedList<object>>();                           // <ServiceHash, ServiceInstances>
		private IEventManager eventManager = new EventManager();

		/// <summary>
		/// Holds the service types whose resolution is in progress. Resolve pushes before building
		/// and pops in a finally block, so a type met again while it is still on the stack is a
		/// cycle.
		/// </summary>
		private Stack<Type> _resolveTrace = new Stack<Type>();

		/// <summary>
		/// Internal default constructor.
		/// </summary>
		private DependencyInjector()
		{
		}

		/// <summary>
		/// Return a new isntance of a <see cref="DependencyInjector"/>.
		/// </summary>
		/// <returns>New isntance of a <see cref="DependencyInjector"/>.</returns>
		public static DependencyInjector Create(DependencyBucket bucket = null, bool verify = false)
		{
			// Initialize runs before Verify so the bucket's registrations and injections are in
			// place. Verify then resolves every service and clears the instances, leaving the
			// bridges in place.
			var injector = new DependencyInjector();
			if (bucket != null)
				injector.Initialize(bucket);

			if (verify)
				injector.Verify();
			return injector;
		}

		//==================================================================================================================
		// Utilities.
		//==================================================================================================================

		public Pair<int, int> ResolveServiceHashCode(Type serviceType)
		{
			// Unqualified keys use 0 as the second half, so an implementation bound under a
			// qualifier with a nonzero hash is not found by an unqualified Resolve.
			return new Pair<int, int>(serviceType.GetHashCode(), 0);
		}

		public Pair<int, int> ResolveServiceHashCode(Type serviceType, ServiceQualifierAttribute qualifier)
		{
			return qualifier == null ? ResolveServiceHashCode(serviceType) : new Pair<int, int>(serviceType.GetHashCode(), qualifier.QualifierHashCode);
		}

		public Pair<int, int> ResolveServiceHashCode(Type serviceType, Type serviceImplType)
		{
			// For Inject the qualifier comes from the implementation class; for injection points
			// it comes from the member (next overload). The two must produce equal hashes to meet
			// at one key.
			return ResolveServiceHashCode(serviceType, serviceImplType.GetAttribute<ServiceQualifierAttribute>());
		}

		public Pair<int, int> ResolveServiceHashCode(Type serviceType, MemberInfo member)
		{
			return ResolveServiceHashCode(serviceType, member.GetAttribute<ServiceQualifierAttribute>());
		}

		//==================================================================================================================
		// Redirectors.
		//==================================================================================================================

		/// <summary>
		/// Request a class to be redirected from an old one to a new one.
		/// </summary>
		/// <param name="oldClass">The old class's name.</param>
		/// <param name="newClass">The new class's name.</param>
		public void AddRedirect(string oldClass, string newClass)
		{
			// A later call for the same name overwrites the earlier target. Redirects are
			// consulted only by ResolveType, and only one step deep: a redirect target is not
			// looked up again.
			classRedirects[oldClass] = newClass;
		}

		/// <summary>
		/// Return the <see cref="Type"/> for a given <see cref="Type.FullName"/>.
		/// </summary>
		/// <param name="className">Class's <see cref="Type.FullName"/>.</param>
		/// <returns>Return the <see cref="Type"/> for a given <see cref="Type.FullName"/>.</returns>
		public Type ResolveType(string className)
		{
			// The redirect lookup uses the dictionary's exact string match, while the type lookup
			// below ignores case. An unknown name throws instead of returning null.
			if (classRedirects.ContainsKey(className))
				className = classRedirects[className];
			return Type.GetType(className, /*throwOnError:*/true, /*ignoreCase:*/true);
		}

		//==================================================================================================================
		// Utilities.
		//==================================================================================================================

		public object ResolveInjectionPoints(object instance, List<Type> dependencies = null)
		{
			// Fills an existing object in three phases. First the methods marked PreConstruct run,
			// then every InjectionPoint member gets the result of Resolve for its type and
			// qualifier, then the PostConstruct methods run. dependencies lists types that must
			// each have an injection point, and each matching member removes one entry. Example:
			// required [ILog, IStore] with only an ILog field leaves [IStore], so
			// MissingInjectionPoints is thrown before any method runs. Members whose types are not
			// in the list are still resolved.
			if (instance == null)
				return instance;

			List<Type> missingDependencies = new List<Type>();
			if (dependencies != null)
				missingDependencies.AddRange(dependencies);

			Type instanceType = instance.GetType();
			List<MemberInfo> members = CollectMembers(instanceType);
			List<MethodInfo> preConstructMethods = new List<MethodInfo>();
			List<MethodInfo> postConstructMethods = new List<MethodInfo>();
			Dictionary<Type, List<MemberInfo>> injectionPoints = new Dictionary<Type, List<MemberInfo>>();
			foreach (MemberInfo member in members)
			{
				InjectionPointAttribute injection = member.GetAttribute<InjectionPointAttribute>();
				if (injection != null)
				{
					Type memberType = member.GetUnderlyingType();
					injectionPoints.GetOrCreate(memberType).Add(member);
					missingDependencies.Remove(memberType);
				}

				MethodInfo methodInfo = member as MethodInfo;
				if (methodInfo != null)
				{
					// A method marked both PreConstruct and PostConstruct is collected only as
					// pre-construct.
					PreConstructAttribute preContructMethod = methodInfo.GetAttribute<PreConstructAttribute>();
					if (preContructMethod != null)
						preConstructMethods.Add(methodInfo);
					else
					{
						PostConstructAttribute postConstructMethod = methodInfo.GetAttribute<PostConstructAttribute>();
						if (postConstructMethod != null)
							postConstructMethods.Add(methodInfo);
					}
				}
			}

			if (missingDependencies.Count == 0)
			{
				foreach (MethodInfo method in preConstructMethods)
					method.Invoke(instance, null);

				foreach (System.Collections.Generic.KeyValuePair<Type, List<MemberInfo>> kvp in injectionPoints)
					foreach (MemberInfo injectionPoint in kvp.Value)
					{
						ServiceQualifierAttribute qualifier = injectionPoint.GetAttribute<ServiceQualifierAttribute>();
						// Resolve returns the key's bridge object, not the implementation, so this
						// member keeps following later wrapper changes.
						injectionPoint.SetValue(instance, Resolve(kvp.Key, qualifier));
					}

				foreach (MethodInfo method in postConstructMethods)
					method.Invoke(instance, null);
			}
			else
				throw new MissingInjectionPoints(instanceType, missingDependencies);

			return instance;
		}

		//==================================================================================================================
		// Register.
		//==================================================================================================================

		public Type Register(Type serviceType)
		{
			// The interface must carry ServiceAttribute, because CollectRootDependencies and the
			// NullService check below read it without a null test.
			if (!serviceType.IsInterface)
				throw new NotAnInterface(serviceType);

			if (services.ContainsKey(serviceType))
				throw new DuplicateService(serviceType);

			services[serviceType] = CollectRootDependencies(serviceType);

			// Inject the NullService, if defined.
			ServiceAttribute attribute = serviceType.GetAttribute<ServiceAttribute>();
			// This builds the bridge for the unqualified key at registration. The NullService
			// class itself is only instantiated later, when Resolve falls back to it because no
			// injection exists.
			if (attribute.NullService != null)
				InjectBridge(serviceType, attribute.NullService, ResolveServiceHashCode(serviceType));

			return serviceType;
		}

		public Type Register<TService>() where TService : class
		{
			return Register(typeof(TService));
		}

		public Type Register(string className)
		{
			return Register(ResolveType(className));
		}

		//==================================================================================================================
		// Inject.
		//==================================================================================================================

		private void InjectBridge(Type serviceType, Type serviceImplementation, Pair<int, int> serviceHashCode)
		{
			// The bridge type named by ServiceAttribute must implement both the service interface
			// and IServiceBridge. It must also expose exactly one injection point typed exactly as
			// the service. For a key that already has a bridge entry, the existing pair is reused
			// and its Second is replaced by a new bridge object.
			ServiceAttribute attribute = serviceType.GetAttribute<ServiceAttribute>();
			if (attribute == null)
				throw new MissingServiceDecorator(serviceType);
			if (attribute.ServiceBridge == null)
				throw new MissingServiceBridge(serviceType);

			if (!serviceType.IsAssignableFromX(attribute.ServiceBridge))
				throw new InvalidServiceBridge(attribute.ServiceBridge);
			if (!typeof(IServiceBridge).IsAssignableFromX(attribute.ServiceBridge))
				throw new InvalidServiceBridge(attribute.ServiceBridge);

			PairMutable<MemberInfo, object> bridge = brigdes.GetOrCreate(serviceHashCode);
			// This local list shadows the injections field for the rest of the method.
			List<Pair<Type, MemberInfo>> injections = GetInjectionPointsForService(serviceType, attribute.ServiceBridge);
			if (injections.Count != 1)
				throw new InvalidInjectionPointsForBridge(attribute.ServiceBridge);

			bridge.First = injections[0].Second;
			bridge.Second = Activator.CreateInstance(attribute.ServiceBridge);
		}

		public void Inject(Type serviceType, Type serviceImplementation)
		{
			if (!serviceType.IsInterface)
				throw new NotAnInterface(serviceType);

			if (!services.ContainsKey(serviceType))
				throw new NotRegistered(serviceType);

			if (!serviceType.IsAssignableFromX(serviceImplementation))
				throw new NotAssignable(serviceType, serviceImplementation);

			// Example: an implementation carrying a ServiceQualifier with hash q is stored under
			// (interface hash, q). It is reachable only by resolving with a qualifier of the same
			// hash.
			Pair<int, int> serviceHashCode = ResolveServiceHashCode(serviceType, serviceImplementation);
			// Binding is refused once the key has an instance list, so Inject must come before the
			// first Resolve of that key.
			if (instances.ContainsKey(serviceHashCode))
				throw new AlreadyResolved(serviceType);

			if (injections.ContainsKey(serviceHashCode))
				throw new DuplicateServiceImplemenattion(serviceType, injections[serviceHashCode], serviceImplementation);
			injections[serviceHashCode] = serviceImplementation;

			InjectBridge(serviceType, serviceImplementation, serviceHashCode);
		}

		public void Inject<TService, TServiceImplementation>() where TService : class where TServiceImplementation : TService
		{
			Inject(typeof(TService), typeof(TServiceImplementation));
		}

		public void Inject(string serviceClassName, string serviceImplementationClassName)
		{
			Inject(ResolveType(serviceClassName), ResolveType(serviceImplementationClassName));
		}

		//==================================================================================================================
		// Resolve.
		//==================================================================================================================

		public object Resolve(Type serviceType, ServiceQualifierAttribute qualifier = null)
		{
			// Once a key has instances, repeated calls return the same bridge object without
			// building anything, so each key holds one instance per injector. The cycle check
			// compares only the service type, so nested qualified and unqualified resolves of the
			// same interface are also reported.
			if (!serviceType.IsInterface)
				throw new NotAnInterface(serviceType);
			if (!services.ContainsKey(serviceType))
				throw new NotRegistered(serviceType);
			Pair<int, int> serviceHashCode = ResolveServiceHashCode(serviceType, qualifier);
			// Example: resolving A builds A's implementation, whose injection point resolves B,
			// whose implementation asks for A again. A is still on the stack, so
			// CircularDependency is thrown with the stack listed top first, [B, A].
			if (_resolveTrace.Contains(serviceType))
				throw new CircularDependency(serviceType, _resolveTrace.ToList());

			// The instance is added only after its injection points are filled, so the trace check
			// above is what stops endless recursion during construction.
			if (!instances.ContainsKey(serviceHashCode) || instances[serviceHashCode].Count == 0)
			{
				try
				{
					_resolveTrace.Push(serviceType);
					Type serviceImplClass = ResolveServiceImplementationClass(serviceType, serviceHashCode);
					InjectServiceInstance(serviceType, serviceImplClass, serviceHashCode);
				}
				catch (NotInjected)
				{
					// A missing binding under a qualifier is reported as its own exception; the
					// unqualified case rethrows NotInjected unchanged.
					if (qualifier != null)
						throw new NoInjectionForQualifier(serviceType);
					throw;
				}
				finally
				{
					// Popping in finally keeps the trace correct when building fails, so a later
					// Resolve is not misreported as circular.
					_resolveTrace.Pop();
				}
			}

			return brigdes[serviceHashCode].Second;
		}

		public TService Resolve<TService>(ServiceQualifierAttribute qualifier = null) where TService : class
		{
			return Resolve(typeof(TService), qualifier) as TService;
		}

		public object Resolve(string serviceClassName, ServiceQualifierAttribute qualifier = null)
		{
			return Resolve(ResolveType(serviceClassName), qualifier);
		}

		//==================================================================================================================
		// Wrapping.
		//==================================================================================================================

		public object PushWrapper(Type serviceType, Type wrapperType, ServiceQualifierAttribute qualifier = null)
		{
			// Resolve runs first so the base implementation and the bridge exist; the wrapper then
			// becomes the new head of the chain and the bridge target. The wrapper needs at least
			// one injection point typed exactly as the service, which it uses to reach the
			// instance below it.
			if (!serviceType.IsInterface)
				throw new NotAnInterface(serviceType);
			if (!services.ContainsKey(serviceType))
				throw new NotRegistered(serviceType);
			if (!serviceType.IsAssignableFromX(wrapperType))
				throw new NotAssignable(serviceType, wrapperType);

			// Resolve dependencies for the given serviceType.
			Resolve(serviceType, qualifier);

			// Resolve wrapper map.
			List<Pair<Type, MemberInfo>> wrapperMap = GetInjectionPointsForService(serviceType, wrapperType);
			if (wrapperMap.Count == 0)
				throw new MissingInjectionPoint(wrapperType, serviceType);

			// Update wrapped dependency with new wrapper bridge.
			Pair<int, int> serviceHashCode = ResolveServiceHashCode(serviceType, qualifier);
			// Passing allDependenciesRequired as false skips the required-dependency check for the
			// wrapper. Its injection points are still filled through Resolve, which hands back the
			// bridge, and by now the bridge targets the wrapper itself.
			object wrapper = InjectServiceInstance(serviceType, wrapperType, serviceHashCode, /*allDependenciesRequired:*/false);
			// This loop therefore re-points those members at the node just below the new head.
			// Example: [W1, impl] becomes [W2, W1, impl], and W2's service members are set to W1.
			foreach (Pair<Type, MemberInfo> wrapperMapping in wrapperMap)
				wrapperMapping.Second.SetValue(wrapper, instances[serviceHashCode].First.Next.Value);          // 1) wrapper knows about the actual (underlaying service) instance
																												// 2) actual service service will be referenced by the wrapper bridge only
			NotifyServiceImplementationChanged(serviceType, wrapper);

			return wrapper;
		}

		public TServiceWrapper PushWrapper<TService, TServiceWrapper>()
			where TService : class
			where TServiceWrapper : class, TService
		{
			return PushWrapper(typeof(TService), typeof(TServiceWrapper)) as TServiceWrapper;
		}

		public object PushWrapper(string serviceClassName, string serviceWrapperClassName)
		{
			return PushWrapper(ResolveType(serviceClassName), ResolveType(serviceWrapperClassName));
		}

		/// <summary>
		/// At least two nodes are required, so the original implementation at the tail is never
		/// removed. Without a wrapperInstance the head is popped. The public RemoveWrapper and
		/// PopWrapper overloads pass no qualifier, so they act only on the unqualified key.
		/// </summary>
		private object RemoveWrapperInternal(Type serviceType, object wrapperInstance = null, ServiceQualifierAttribute qualifier = null)
		{
			if (!serviceType.IsInterface)
				throw new NotAnInterface(serviceType);

			Pair<int, int> serviceHashCode = ResolveServiceHashCode(serviceType, qualifier);
			if (!instances.ContainsKey(serviceHashCode) || instances[serviceHashCode].Count < 2)
				throw new NothingInstantiated(serviceType);

			object result = wrapperInstance;
			if (wrapperInstance != null)
			{
				Type wrapperType = wrapperInstance.GetType();
				if (!services.ContainsKey(serviceType))
					throw new NotRegistered(serviceType);
				if (!serviceType.IsAssignableFromX(wrapperType))
					throw new NotAssignable(serviceType, wrapperType);

				// Find matches list values by Equals.
				LinkedListNode<object> wrapperLink = instances[serviceHashCode].Find(wrapperInstance);
				if (wrapperLink == null)
					throw new WrapperNotRegistered(serviceType, wrapperInstance);

				// For a node inside the chain, the wrapper above it is re-pointed past it.
				// Example: removing W1 from [W2, W1, impl] sets W2's service injection points to
				// impl, leaving [W2, impl].
				if (wrapperLink.Previous != null && wrapperLink.Previous.Value != null && wrapperLink.Next != null && wrapperLink.Next.Value != null)    // wrapper is in the middle, just remove the link but update the referencies
				{
					object previousService = wrapperLink.Previous.Value;
					object nextService = wrapperLink.Next.Value;

					List<Pair<Type, MemberInfo>> wrapperMap = GetInjectionPointsForService(serviceType, previousService.GetType());
					foreach (Pair<Type, MemberInfo> wrapperMapping in wrapperMap)
						wrapperMapping.Second.SetValue(previousService, nextService);							// 1) wrapper knows about the actual (underlaying service) instance
																												// 2) actual service service will be referenced by the wrapper bridge only

					instances[serviceHashCode].Remove(wrapperLink);                                         // remove current wrapper link
				}
				else          // target wrapper == first or last wrapper
				{
					result = instances[serviceHashCode].First.Value;											// return target wrapper
					instances[serviceHashCode].RemoveFirst();												// remove target wrapper
				}
			}
			else
			{
				result = instances[serviceHashCode].First.Value;											// return top level wrapper
				instances[serviceHashCode].RemoveFirst();													// remove top level wrapper
			}

			// After any removal the bridge is re-pointed at the new head, and listeners are told
			// the service changed.
			RefreshServiceBridge(serviceHashCode, instances[serviceHashCode].First.Value);
			NotifyServiceImplementationChanged(serviceType, instances[serviceHashCode].First.Value);

			return result;
		}

		public object RemoveWrapper(Type serviceType, object wrapperInstance)
		{
			return RemoveWrapperInternal(serviceType, wrapperInstance);
		}

		public TService RemoveWrapper<TService>(object wrapperInstance)
			where TService : class
		{
			return RemoveWrapper(typeof(TService), wrapperInstance) as TService;
		}

		public object RemoveWrapper(string serviceClassName, object wrapperInstance)
		{
			return RemoveWrapper(ResolveType(serviceClassName), wrapperInstance);
		}

		public object PopWrapper(Type serviceType)
		{
			return RemoveWrapperInternal(serviceType);
		}

		public TService PopWrapper<TService>()
			where TService : class
		{
			return PopWrapper(typeof(TService)) as TService;
		}

		public object PopWrapper(string serviceClassName)
		{
			return PopWrapper(ResolveType(serviceClassName));
		}

		//==================================================================================================================
		// Verification.
		//==================================================================================================================

		public void Verify()
		{
			// The passes run in this order because the cycle walk looks up each dependency in
			// services. That lookup only succeeds once the first pass has shown every dependency
			// is registered. The final pass requires each registered service to be resolvable,
			// either through an injection or through its NullService.
			foreach (KeyValuePair<Type, List<Type>> service in services)
			{
				VerifyMissingDependencies(service.Key);
				VerifyNullServices(service.Key);
			}

			foreach (KeyValuePair<Type, List<Type>> service in services)
			{
				List<Type> typeTrace = new List<Type>();
				VerifyCircularDependency(service.Key, service.Value, typeTrace);
			}

			// Bridges survive the clear below, so a later Resolve builds fresh instances and
			// refreshes the same bridge objects handed out here.
			foreach (KeyValuePair<Type, List<Type>> service in services)
				Resolve(service.Key);

			// Verify resolves everything to prove it can be built, then drops the instances.
			// Bridges and the implementation-class cache stay in place.
			instances.Clear();
		}

		//==================================================================================================================
		// Utilities.
		//==================================================================================================================

		private void Initialize(DependencyBucket bucket)
		{
			// Redirects are added first so the class names in the injections below already go
			// through them. Each injection registers its service, so a service named twice in one
			// bucket throws DuplicateService. Entries whose ImplementationClassName passes IsValid
			// are also bound to that class.
			if (bucket.ClassRedirectors != null)
				foreach (DependencyClassRedirect redirect in bucket.ClassRedirectors)
					AddRedirect(redirect.OldClassName, redirect.NewClassName);

			if (bucket.ServiceInjections != null)
				foreach (DependencyServiceInjection injection in bucket.ServiceInjections)
				{
					if (injection.ImplementationClassName.IsValid())
						Inject(Register(injection.ServiceClassName), ResolveType(injection.ImplementationClassName));
					else
						Register(injection.ServiceClassName);
				}
		}

		/// <summary>
		/// Each declared dependency must itself be a registered service.
		/// </summary>
		private void VerifyMissingDependencies(Type serviceType)
		{
foreach (Type dependency in services[serviceType])
				if (!services.ContainsKey(dependency))
					throw new MissingDependency(dependency);
		}

		/// <summary>
		/// Example: A depends on B and B depends on A. Checking A adds B to the trace and walks B's
		/// list [A], which contains A, so CircularDependency(A, [B]) is thrown.
		/// </summary>
		private void VerifyCircularDependency(Type serviceType, List<Type> dependencies, List<Type> typeTrace)
		{
			if (dependencies == null || dependencies.Count == 0)
				return;
			// Detects cycles that lead back to the starting service or to any type on the current
			// path. The trace holds only the path being walked.
			if (dependencies.Contains(serviceType))
				throw new CircularDependency(serviceType, typeTrace);
			foreach (Type dependency in dependencies)
			{
				if (typeTrace.Contains(dependency))
					throw new CircularDependency(dependency, typeTrace);
				typeTrace.Add(dependency);
				VerifyCircularDependency(serviceType, services[dependency], typeTrace);
				typeTrace.RemoveAt(typeTrace.Count - 1);
			}
		}

		/// <summary>
		/// Only checks that the NullService class implements the interface.
		/// </summary>
		private void VerifyNullServices(Type serviceType)
		{
			ServiceAttribute attribute = serviceType.GetAttribute<ServiceAttribute>();
			if (attribute != null && attribute.NullService != null)
			{
				if (!serviceType.IsAssignableFromX(attribute.NullService))
					throw new InvalidNullService(serviceType, attribute.NullService);
			}
		}

		/// <summary>
		/// Cached statically per interface for all injectors. ServiceAttribute is required. A
		/// dependency listed twice throws DuplicateDependency and leaves nothing cached. When the
		/// attribute lists no Dependencies, the result is an empty list.
		/// </summary>
		private List<Type> CollectRootDependencies(Type serviceType)
		{
			if (_rootDependencyCache.ContainsKey(serviceType))
				return _rootDependencyCache[serviceType];

			List<Type> dependencies = new List<Type>();
			ServiceAttribute attribute = serviceType.GetAttribute<ServiceAttribute>();
			if (attribute.Dependencies != null)
				foreach (Type dependency in attribute.Dependencies)
				{
					if (dependencies.Contains(dependency))
						throw new DuplicateDependency(dependency);
					dependencies.Add(dependency);
				}

			_rootDependencyCache[serviceType] = dependencies;

			return dependencies;
		}

		private List<MemberInfo> CollectMembers(Type serviceImplType)
		{
			if (_memberCache.ContainsKey(serviceImplType))
				return _memberCache[serviceImplType];

			List<MemberInfo> memberCache = new List<MemberInfo>();
			// Methods, properties and fields are gathered with the same binding flags, so
			// injection points and construct methods can be any member these flags reach.
			memberCache.AddRange(serviceImplType.GetMethods(DependencyConstants.INJECTION_BINDING_FLAGS));
			memberCache.AddRange(serviceImplType.GetProperties(DependencyConstants.INJECTION_BINDING_FLAGS));
			memberCache.AddRange(serviceImplType.GetFields(DependencyConstants.INJECTION_BINDING_FLAGS));

			_memberCache[serviceImplType] = memberCache;

			return memberCache;
		}

		/// <summary>
		/// Return all the injection points that are assignable from the <paramref name="serviceType"/>
		/// to this instance's type.
		/// </summary>
		/// <param name="serviceType">Lookup filter.</param>
		/// <param name="serviceImplType">Type to process.</param>
		/// <returns>Return all the injection points that are assignable from the <paramref name="serviceType"/>
		/// to this instance's type.</returns>
		private List<Pair<Type, MemberInfo>> GetInjectionPointsForService(Type serviceType, Type serviceImplType)
		{
			// Members match only when their type equals serviceType exactly; a member typed as a
			// base or derived interface is skipped. The cached list is created before it is
			// filled, so an empty result is cached too.
			if (_injectionForServiceCache.ContainsKey(serviceImplType) && _injectionForServiceCache[serviceImplType].ContainsKey(serviceType))
				return _injectionForServiceCache[serviceImplType][serviceType];

			List<Pair<Type, MemberInfo>> servicePoints = _injectionForServiceCache.GetOrCreate(serviceImplType).GetOrCreate(serviceType);
			List<MemberInfo> members = CollectMembers(serviceImplType);
			foreach (MemberInfo member in members)
			{
				InjectionPointAttribute injectionPoint = member.GetAttribute<InjectionPointAttribute>();
				if (injectionPoint != null)
				{
					Type memberType = member.GetUnderlyingType();
					if (memberType == serviceType)
						servicePoints.Add(new Pair<Type, MemberInfo>(memberType, member));
				}
			}

			return servicePoints;
		}

		/// <summary>
		/// Resolves each declared dependency in declaration order. The array holds bridge objects,
		/// not implementations.
		/// </summary>
		private object[] ResolveDependencies(Type serviceType)
		{
			List<object> dependencies = new List<object>();
			List<Type> serviceDependencies = services[serviceType];

			foreach (Type serviceDependency in serviceDependencies)
				dependencies.Add(Resolve(serviceDependency));

			return dependencies.ToArray();
		}

		/// <summary>
		/// An explicit injection for the key wins. Otherwise the interface's NullService is used,
		/// for qualified keys as well. NotInjected is thrown only when neither exists, and Resolve
		/// may turn it into NoInjectionForQualifier.
		/// </summary>
		private Type ResolveServiceImplementationClass(Type serviceType, Pair<int, int> serviceHashCode)
		{
			if (_serviceImplementationClassCache.ContainsKey(serviceHashCode))
				return _serviceImplementationClassCache[serviceHashCode];

			Type result = null;
			if (injections.ContainsKey(serviceHashCode))
				result = injections[serviceHashCode];
			else
			{
				ServiceAttribute attribute = serviceType.GetAttribute<ServiceAttribute>();
				if (attribute != null && attribute.NullService != null)
					result = attribute.NullService;
			}

			if (result == null)
				throw new NotInjected(serviceType);

			_serviceImplementationClassCache[serviceHashCode] = result;

			return result;
		}

		/// <summary>
		/// Create a service's implementation instance.
		/// </summary>
		private object InjectServiceInstance(Type serviceType, Type serviceImplClass, Pair<int, int> serviceHashCode, bool allDependenciesRequired = true)
		{
			// Instance this serivce's implementation.
			object instance = ResolveInjectionPoints(Activator.CreateInstance(serviceImplClass), allDependenciesRequired ? services[serviceType] : null);

			// Register the new class instance.
			if (!instances.ContainsKey(serviceHashCode))
				instances[serviceHashCode] = new LinkedList<object>();

			// The instance is created with Activator.CreateInstance, so the class needs a public
			// parameterless constructor. It is added to the front of the key's list only after its
			// injection points are filled. The bridge is then created if missing and pointed at
			// it.
			instances[serviceHashCode].AddFirst(instance);

			// Update service bridge.
			if (!brigdes.ContainsKey(serviceHashCode))
				InjectBridge(serviceType, serviceImplClass, serviceHashCode);
			RefreshServiceBridge(serviceHashCode, instance);

			return instance;
		}

		private void RefreshServiceBridge(Pair<int, int> serviceHashCode, object serviceImpl)
		{
			PairMutable<MemberInfo, object> bridge = brigdes.GetOrCreate(serviceHashCode);
			// Writes the implementation into the bridge's single injection point on the bridge
			// object.
			bridge.First.SetValue(bridge.Second, serviceImpl);
		}

		//==================================================================================================================
		// IEventManager.
		//==================================================================================================================

		private void NotifyServiceImplementationChanged(Type serviceType, object newServiceImpl)
		{
			// The event object is created only when someone listens. Listeners receive the service
			// type but not the new implementation.
			if (eventManager.HasListener<OnServiceChanged>())
				eventManager.TriggerEvent(new OnServiceChanged(serviceType));
		}

		/// <summary>
		/// These IEventManager members forward to the private EventManager, the same one that
		/// raises OnServiceChanged on wrapper changes.
		/// </summary>
		public void AddListener<T>(EventDelegate<T> del) where T : IEvent
		{
			eventManager.AddListener(del);
		}

		public void AddListenerOnce<T>(EventDelegate<T> del) where T : IEvent
		{
			eventManager.AddListenerOnce(del);
		}

		public void RemoveListener<T>(EventDelegate<T> del) where T : IEvent
		{
			eventManager.RemoveListener(del);
		}

		public void RemoveAll()
		{
			eventManager.RemoveAll();
		}

		public bool HasListener<T>(EventDelegate<T> del) where T : IEvent
		{
			return eventManager.HasListener(del);
		}

		public bool HasListener<T>() where T : IEvent
		{
			return eventManager.HasListener<T>();
		}

		public bool TriggerEvent(IEvent e)
		{
			return eventManager.TriggerEvent(e);
		}
	}
}
