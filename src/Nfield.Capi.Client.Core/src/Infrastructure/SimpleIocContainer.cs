/*
 * Implements a small reflection-based dependency container. Types are bound to concrete
 * implementations or to fixed instances, and resolution builds each object through its widest
 * public constructor, filling the parameters recursively. Registrations are stored per requested
 * type in _registrations, while singletons are cached per concrete type in _singletonInstances, so
 * registrations that resolve to the same concrete type share one cached object. An unregistered
 * concrete type is registered on the fly as transient, and IEnumerable<T> requests are sent to
 * ResolveAll<T>. A process-wide instance is created lazily, handed to a provider by Initialize,
 * and released by Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TordeRia;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core.Infrastructure
{
    public class SimpleIocContainer : DisposableObject, IDependencyResolver, ISpecificBinder
    {
        /// <summary>
        /// This shared container backs Initialize. Dispose resets it to null, so the next read of
        /// Instance builds a new container.
        /// </summary>
        private static SimpleIocContainer _instance;

        /// <summary>
        /// Cached reflection handle to the generic, parameterless ResolveAll&lt;T&gt;, used to fill
        /// IEnumerable&lt;T&gt; constructor parameters.
        /// </summary>
        private readonly MethodInfo _resolveAllMethod;

        public static IDisposable Initialize()
        {
            return
                Initialize(DependencyResolverProvider.SetImplementationProvider);
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static IDisposable Initialize(Action<FuncCallback<IDependencyResolver>> registerMethod)
        {
            Ensure.ArgumentNotNull(registerMethod, "registerMethod");

            // The callback reads Instance each time it is called, so after Dispose clears
            // _instance the caller gets a fresh container, not the disposed one.
            registerMethod.Invoke(() => Instance);

            return Instance;
        }

        private static SimpleIocContainer Instance
        {
            get { return _instance ?? (_instance = new SimpleIocContainer()); }
        }

        /// <summary>
        /// Keys are the requested types, interface or class. The value is a
        /// SingleRegistrationCollection unless multiple bindings were allowed when the key was
        /// first added.
        /// </summary>
        private readonly IDictionary<Type, ICollection<Registration>> _registrations = new Dictionary<Type, ICollection<Registration>>();
        /// <summary>
        /// Keys are the concrete TypeToResolve, not the requested type, so one object bound under
        /// two interfaces is stored once.
        /// </summary>
        private readonly IDictionary<Type, object> _singletonInstances = new Dictionary<Type, object>();

        internal SimpleIocContainer()
        {
            // Of the four public ResolveAll overloads, only ResolveAll<T>() is generic and takes
            // no parameters, so Single finds it. Renaming it, or adding another overload of the
            // same shape, makes Single throw here.
            _resolveAllMethod =
                GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(mi => mi.Name == "ResolveAll")
                    .Where(mi => mi.IsGenericMethod)
                    .Where(mi => mi.GetGenericArguments().Length == 1)
                    .Where(mi => mi.GetParameters().Length == 0)
                    .Single();

            // Registers the container as a singleton under IDependencyResolver, so any constructor
            // that asks for IDependencyResolver receives this container.
            BindInstance<IDependencyResolver>(this);
        }

        #region [PRIVATE METHODS]

        private object ResolveTypeWithArguments(Type type, IDictionary<string, object> injectedArguments)
        {
            var registrations = FindOrRegisterRegistrations(type);
            // Single throws unless exactly one registration exists, so a type bound several times
            // with allowMultipleBindings can only be obtained through ResolveAll.
            var registration = registrations.Single();

            // injectedArguments reach only the top-level constructor; nested dependencies are
            // resolved without them.
            return FindOrCreateInstance(registration, injectedArguments);
        }

        private IEnumerable<Registration> FindOrRegisterRegistrations(Type type)
        {
            ICollection<Registration> registrations;
            // An unknown key is registered on the spot as a transient binding to itself; for an
            // interface or abstract type this throws TypeRegistrationException.
            if (!_registrations.TryGetValue(type, out registrations))
            {
                registrations = RegisterType(type);
            }

            return registrations;
        }

        private ICollection<Registration> RegisterType(Type typeToRegister)
        {
            return Register(typeToRegister, typeToRegister, BindingBehavior.TransientInstance, false);
        }

        private ICollection<Registration> Register(Type typeToRegister, Type typeToResolve, BindingBehavior bindingBehavior, bool allowMultipleRegistrations)
        {
            // The check applies to the implementation type, but the exception names
            // typeToRegister, so binding IFoo to an abstract class reports IFoo.
            if (typeToResolve.IsAbstract || typeToResolve.IsInterface)
            {
                throw new TypeRegistrationException(typeToRegister);
            }
            return CreateRegistration(typeToRegister, typeToResolve, bindingBehavior, allowMultipleRegistrations);
        }

        private void Register(Type typeToRegister, object instanceResolve, bool allowMultipleRegistrations, bool replaceExistingRegistration)
        {
            Ensure.ArgumentNotNull(instanceResolve, "instanceToResolve");
            // Both the registration's TypeToResolve and the singleton cache key are the object's
            // runtime type, not typeToRegister.
            var typeToResolve = instanceResolve.GetType();

            // Without replacement, a second BindInstance<T> for the same T reaches
            // SingleRegistrationCollection.Add and throws MultipleTypeRegistrationException.
            if (replaceExistingRegistration)
            {
                RemoveRegistration(typeToRegister, typeToResolve, instanceResolve);
            }

            CreateRegistration(typeToRegister, typeToResolve, BindingBehavior.SingletonInstance, allowMultipleRegistrations);
            // Overwrites any cached singleton of the same concrete type, without disposing it.
            _singletonInstances[typeToResolve] = instanceResolve;
        }

        private void RemoveRegistration(Type typeToRegister, Type typeToResolve, object instanceResolve) 
        {
            ICollection<Registration> registrations;
            if (_registrations.TryGetValue(typeToRegister, out registrations)) 
            {
                // SingleOrDefault throws if a multi-registration key holds two entries with this
                // same concrete type.
                var registrationToRemove = registrations.SingleOrDefault(reg => reg.TypeToResolve == typeToResolve);
                if (registrationToRemove != null)
                {
                    registrations.Remove(registrationToRemove);
                }
                
                // A single-registration key is removed from the dictionary altogether, even when
                // its entry had a different concrete type; a list key stays, possibly empty.
                if (registrations is SingleRegistrationCollection)
                {
                    _registrations.Remove(typeToRegister);
                }
            }

            // This runs even when no registration matched, so a cached singleton of the new
            // object's concrete type is cleared whenever one exists.
            RemoveSingleton(typeToResolve, instanceResolve);
        }

        private void RemoveSingleton(Type typeToResolve, object instanceResolve = null)
        {
            object singleton;
            if (!_singletonInstances.TryGetValue(typeToResolve, out singleton))
            {
                return;
            }
            
            _singletonInstances.Remove(typeToResolve);
            var disposable = singleton as IDisposable;

            // Non-disposable singletons need no cleanup, and the object being rebound is not
            // disposed because it is about to be stored again.
            if ((disposable == null) || ((instanceResolve != null) && (disposable.Equals(instanceResolve))))
            {
                return;
            }

            // Exceptions from Dispose are swallowed so that rebinding and container teardown can
            // go on.
            try
            {
                disposable.Dispose();
            }
            catch {}
        }

        private ICollection<Registration> CreateRegistration(Type typeToRegister, Type typeToResolve, BindingBehavior bindingBehavior, bool allowMultipleRegistrations)
        {
            var registration = new Registration { RegisteredType = typeToRegister, TypeToResolve = typeToResolve, Behaviour = bindingBehavior };

            ICollection<Registration> registrations;
            if (!_registrations.TryGetValue(typeToRegister, out registrations))
            {
                // The collection kind is fixed when the key is first seen; the
                // allowMultipleRegistrations value passed on later calls for that key has no
                // effect.
                registrations = !allowMultipleRegistrations
                                    ? (ICollection<Registration>) new SingleRegistrationCollection()
                                    : new List<Registration>();
                _registrations[typeToRegister] = registrations;
            }
            // Add throws MultipleTypeRegistrationException if a SingleRegistrationCollection
            // already holds an entry.
            registrations.Add(registration);
            return registrations;
        }

        private object FindOrCreateInstance(Registration registration, IDictionary<string, object> injectedArguments = null)
        {
            injectedArguments = injectedArguments ?? new Dictionary<string, object>();
            
            // A cached instance is returned whatever the Behaviour, so a transient registration
            // whose concrete type was bound with BindInstance still yields that bound object.
            var instance = FindAlreadyCreatedSingleton(registration);
            if (instance != null)
            {
                return instance;
            }

            // Chooses the public constructor with the most parameters, with ties going to
            // whichever GetConstructors lists first, and stores it on the registration so this
            // reflection runs only once per registration.
            registration.Constructor = registration.Constructor ?? (from info in registration.TypeToResolve.GetConstructors()
                                                           orderby info.GetParameters().Length descending
                                                           select info).FirstOrDefault();

            if (registration.Constructor == null)
            {
                throw new MissingMethodException(registration.TypeToResolve.FullName,
                    String.Format(CultureInfo.InvariantCulture,
                        "No public constructor defined for class {0}",
                        registration.TypeToResolve.FullName));
            }

            registration.Parameters = registration.Parameters ?? registration.Constructor.GetParameters();

            // Each parameter takes an injected argument with the same name if there is one;
            // otherwise it is resolved through ResolveInternal, which may auto-register and
            // recurse. Example: ResolveWithInjectedArgument<Foo>("id", 5) passes 5 for Foo's id
            // parameter and resolves the rest.
            var arguments = from param in registration.Parameters
                            select injectedArguments.ContainsKey(param.Name)
                                       ? injectedArguments[param.Name]
                                       : ResolveInternal(param.ParameterType);

            // ToArray runs the lazy query, so every dependency is built before the constructor is
            // invoked.
            return RegisterCreatedInstance(registration, registration.Constructor.Invoke(arguments.ToArray()));
        }

        private object FindAlreadyCreatedSingleton(Registration registration)
        {
            if (!_singletonInstances.ContainsKey(registration.TypeToResolve))
            {
                return null;
            }
            return _singletonInstances[registration.TypeToResolve];
        }

        private object RegisterCreatedInstance(Registration registration, object instance)
        {
            // Only SingletonInstance registrations cache the new object, so transient ones produce
            // a fresh object on every resolve.
            if (registration.Behaviour == BindingBehavior.SingletonInstance)
            {
                _singletonInstances[registration.TypeToResolve] = instance;
            }
            return instance;
        }

        private static IDictionary<string, object> BuildArguments(IDictionary arguments)
        {
            // Every key must be a string, or Cast throws InvalidCastException.
            return arguments.Keys.Cast<string>().ToDictionary(key => key, key => arguments[key]);
        }

        private object ResolveInternal(Type type)
        {
            return !IsRequestForEnumerable(type) ? ResolveTypeWithArguments(type, null) : ResolveAsEnumerable(type);
        }

        private IEnumerable<object> ResolveEnumerableInternal(Type type)
        {
            // Registrations are looked up, or auto-registered, at call time, but the instances are
            // created lazily, so enumerating the result twice builds transient objects twice.
            return from registration in FindOrRegisterRegistrations(type) select FindOrCreateInstance(registration);
        }

        private object ResolveAsEnumerable(Type type)
        {
            Type[] typeArguments = type.GetGenericArguments();
            // For IEnumerable<IFoo> this calls ResolveAll<IFoo>(), which returns a typed sequence
            // the constructor parameter can accept.
            var resolveMethod = _resolveAllMethod.MakeGenericMethod(typeArguments);
            return resolveMethod.Invoke(this, null);
        }

        private static bool IsRequestForEnumerable(Type type)
        {
            // Only IEnumerable<T> itself counts as a collection request; List<T> or arrays go
            // through single resolution instead.
            return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IEnumerable<>));
        }
        #endregion

        #region [IDependencyResolver]

        public IDependencyResolver AddBindings(params IBindingProvider[] providers)
        {
            Ensure.ArgumentNotNull(providers, "providers");

            // Each provider writes its bindings into this container through LoadBindings, in array
            // order.
            foreach (var bindingProvider in providers)
            {
                bindingProvider.LoadBindings(this);
            }

            return this;
        }

        public T Resolve<T>() where T : class
        {
            return (T)ResolveInternal(typeof(T));
        }

        public T Resolve<T>(string key) where T : class
        {
            // Keyed resolution and keyed binding are not supported; every keyed overload throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public T Resolve<T>(Type type) where T : class
        {
            return (T)ResolveInternal(type);
        }

        public T Resolve<T>(Type type, string key) where T : class
        {
            throw new NotSupportedException();
        }

        public T ResolveWithInjectedArgument<T>(string argument, object value) where T : class
        {
            return (T)ResolveTypeWithArguments(typeof(T), new Dictionary<string, object> { { argument, value } });
        }

        public T ResolveWithInjectedArguments<T>(IDictionary arguments) where T : class
        {
            return (T)ResolveTypeWithArguments(typeof(T), BuildArguments(arguments));
        }

        public T ResolveWithInjectedArgument<T>(Type type, string argument, object value) where T : class
        {
            return (T)ResolveTypeWithArguments(type, new Dictionary<string, object> { { argument, value } });
        }

        public T ResolveWithInjectedArguments<T>(Type type, IDictionary arguments) where T : class
        {
            return (T)ResolveTypeWithArguments(type, BuildArguments(arguments));
        }

        public IEnumerable<T> ResolveAll<T>() where T : class
        {
            return ResolveEnumerableInternal(typeof(T)).Cast<T>();
        }

        public IEnumerable<object> ResolveAll(Type type)
        {
            return ResolveEnumerableInternal(type);
        }

        public IEnumerable<T> ResolveAll<T>(string key) where T : class
        {
            throw new NotSupportedException();
        }

        public IEnumerable<object> ResolveAll(Type type, string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Any exception, including registration and constructor failures, is caught and null is
        /// returned.
        /// </summary>
        public T TryResolve<T>() where T : class
        {
            try
            {
                return Resolve<T>();
            }
            catch
            {
                return default(T);
            }
        }

        public T TryResolve<T>(Type type) where T : class
        {
            try
            {
                return Resolve<T>(type);
            }
            catch 
            {
                return default(T);
            }
        }
        #endregion

        #region [IRegistrationBinder]

        public void Bind(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior)
        {
            Bind(typeToBind, typeToResolve, bindingBehavior, false);
        }

        /// <summary>
        /// Throws TypeRegistrationException when typeToResolve is abstract or an interface, and
        /// MultipleTypeRegistrationException on a second binding for a single-binding key.
        /// </summary>
        public void Bind(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior, bool allowMultipleBindings)
        {
            Register(typeToBind, typeToResolve, bindingBehavior, allowMultipleBindings);
        }

        public void Bind(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior, string key)
        {
            throw new NotSupportedException();
        }

        public void Bind(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior, string key,
                         bool allowMultipleBindings)
        {
            throw new NotSupportedException();
        }

        public void Bind(Type typeToResolve, params Type[] typeToBind)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region [IInstanceBinder]

        public void BindInstance(Type typeToBind, object instanceToResolve)
        {
            BindInstance(typeToBind, instanceToResolve, false);
        }

        public void BindInstance(Type typeToBind, object instanceToResolve, bool allowMultipleBindings)
        {
            Register(typeToBind, instanceToResolve, allowMultipleBindings, false);
        }
        public void BindInstance<T>(T instance) where T : class
        {
            Register(typeof(T), instance, false, false);
        }

        /// <summary>
        /// With replaceExistingBinding set to true, T's existing single registration is dropped and
        /// any cached singleton of the instance's concrete type is removed, and disposed unless it
        /// is this same object, before the new binding is made.
        /// </summary>
        public void BindInstance<T>(T instance, bool replaceExistingBinding) where T : class
        {
            Register(typeof(T), instance, false, replaceExistingBinding);
        }

        #endregion

        /// <summary>
        /// Binds a type to itself with the given behaviour, subject to the same abstract and
        /// interface check as Bind.
        /// </summary>
        public void BindType(Type typeToBind, BindingBehavior bindingBehavior)
        {
            Register(typeToBind, typeToBind, bindingBehavior, false);
        }

        protected override void Dispose(bool disposing)
        {
            // Cleared before anything else, even when disposing is false, so the next read of
            // Instance creates a new container.
            _instance = null;

            if (disposing)
            {
                // The keys are copied with ToArray because RemoveSingleton modifies the dictionary
                // inside the loop, and every disposable singleton is disposed with its errors
                // ignored.
                foreach (var singleton in _singletonInstances.Keys.ToArray())
                {
                    RemoveSingleton(singleton);
                }

                _registrations.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds at most one registration and is used for keys that do not allow multiple bindings.
        /// </summary>
        internal class SingleRegistrationCollection : ICollection<Registration>
        {

            private Registration _registration;

           
            public IEnumerator<Registration> GetEnumerator()
            {
                return _registration == null
                       ? Enumerable.Empty<Registration>().GetEnumerator() 
                       : new List<Registration> {_registration}.GetEnumerator();
            }

            System.Collections.IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(Registration item)
            {
                Ensure.ArgumentNotNull(item, "item");
                // A second Add throws MultipleTypeRegistrationException naming the new item's
                // RegisteredType and leaves the stored entry in place.
                if (_registration != null)
                {
                    throw new MultipleTypeRegistrationException(item.RegisteredType);
                }

                _registration = item;
            }

            public void Clear()
            {
                _registration = null;
            }

            public bool Contains(Registration item)
            {
                return _registration == item;
            }

            public void CopyTo(Registration[] array, int arrayIndex)
            {
                Ensure.ArgumentNotNull(array, "array");
                array[arrayIndex] = _registration;
            }

            public bool Remove(Registration item)
            {
                // Clears the slot only when the given item is the stored one as compared by ==.
                if (Contains(item))
                {
                    Clear();
                    return true;
                }
                return false;
            }

            public int Count
            {
                // Returns 0 when the slot is empty and 1 otherwise.
                get { return _registration != null ? 1 : 0 ; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }
        }
    }
}
