// Stand-in for the TinyIoC container (not served as a package): a small working container with
// the members this program calls (Current, Register ... AsSingleton/AsMultiInstance, Resolve,
// ResolveAll, CanResolve, ResolveOptions, NamedParameterOverloads, Dispose). Written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    /// <summary>
    /// Constructor arguments given by parameter name; they win over resolved values.
    /// </summary>
    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
        public static readonly NamedParameterOverloads Default = new NamedParameterOverloads();
    }

    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }

    /// <summary>
    /// With Fail, a named request takes only the registration of that name.
    /// </summary>
    public sealed class ResolveOptions
    {
        public NamedResolutionFailureActions NamedResolutionFailureAction { get; set; }
    }

    public sealed class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception innerException = null)
            : base("Unable to resolve type: " + type.FullName, innerException)
        {
        }
    }

    /// <summary>
    /// Registrations are keyed by type and name (unnamed is ""); registering the same key again
    /// replaces the earlier registration. Unregistered concrete classes are built on request, an
    /// IEnumerable&lt;T&gt; request gets every registration of T.
    /// </summary>
    public sealed class TinyIoCContainer : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Dictionary<(Type, string), Factory> _registrations = new Dictionary<(Type, string), Factory>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        /// <summary>
        /// Chooses how a type registration builds its objects.
        /// </summary>
        public sealed class RegisterOptions
        {
            private readonly Factory _factory;

            internal RegisterOptions(Factory factory)
            {
                _factory = factory;
            }

            public RegisterOptions AsSingleton()
            {
                _factory.Singleton = true;
                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                _factory.Singleton = false;
                _factory.Instance = null;
                return this;
            }
        }

        internal sealed class Factory
        {
            public Type ImplementationType;
            public bool Singleton;
            public object Instance;
            public bool OwnsInstance;
        }

        public RegisterOptions Register(Type registerType)
        {
            return Register(registerType, registerType, string.Empty);
        }

        public RegisterOptions Register(Type registerType, Type registerImplementation)
        {
            return Register(registerType, registerImplementation, string.Empty);
        }

        /// <summary>
        /// A new type registration is a singleton until AsMultiInstance is called.
        /// </summary>
        public RegisterOptions Register(Type registerType, Type registerImplementation, string name)
        {
            if (registerType == null) throw new ArgumentNullException(nameof(registerType));
            if (registerImplementation == null) throw new ArgumentNullException(nameof(registerImplementation));
            if (registerImplementation.IsAbstract || !registerType.IsAssignableFrom(registerImplementation))
            {
                throw new ArgumentException("Cannot register " + registerImplementation.FullName + " as " + registerType.FullName);
            }

            // A new type registration is always a singleton in this stub. TinyIoC makes it a
            // singleton only when the registered type is an interface or abstract class, and
            // multi-instance when it is concrete, so a plain Register(type) gives a new object per
            // resolve there.
            var factory = new Factory { ImplementationType = registerImplementation, Singleton = true };
            Store(registerType, name, factory);
            return new RegisterOptions(factory);
        }

        public RegisterOptions Register(Type registerType, object instance)
        {
            return Register(registerType, instance, string.Empty);
        }

        public RegisterOptions Register(Type registerType, object instance, string name)
        {
            if (registerType == null) throw new ArgumentNullException(nameof(registerType));
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            if (!registerType.IsInstanceOfType(instance))
            {
                throw new ArgumentException("Instance is not a " + registerType.FullName);
            }

            var factory = new Factory { ImplementationType = instance.GetType(), Singleton = true, Instance = instance };
            Store(registerType, name, factory);
            return new RegisterOptions(factory);
        }

        public RegisterOptions Register<TRegister>(TRegister instance) where TRegister : class
        {
            return Register(typeof(TRegister), instance, string.Empty);
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T), string.Empty, NamedParameterOverloads.Default);
        }

        public T Resolve<T>(string name) where T : class
        {
            return (T)Resolve(typeof(T), name, NamedParameterOverloads.Default);
        }

        public T Resolve<T>(NamedParameterOverloads parameters) where T : class
        {
            return (T)Resolve(typeof(T), string.Empty, parameters);
        }

        public object Resolve(Type resolveType)
        {
            return Resolve(resolveType, string.Empty, NamedParameterOverloads.Default);
        }

        public object Resolve(Type resolveType, string name)
        {
            return Resolve(resolveType, name, NamedParameterOverloads.Default);
        }

        public object Resolve(Type resolveType, NamedParameterOverloads parameters)
        {
            return Resolve(resolveType, string.Empty, parameters);
        }

        public T Resolve<T>(string name, ResolveOptions options) where T : class
        {
            return (T)Resolve(typeof(T), name, options);
        }

        public object Resolve(Type resolveType, string name, ResolveOptions options)
        {
            if (!CanResolve(resolveType, name, options))
            {
                throw new TinyIoCResolutionException(resolveType);
            }
            return Resolve(resolveType, name, NamedParameterOverloads.Default);
        }

        public bool CanResolve<T>(string name, ResolveOptions options) where T : class
        {
            return CanResolve(typeof(T), name, options);
        }

        /// <summary>
        /// True when a registration answers the name, or, unless the options say Fail, the unnamed one.
        /// </summary>
        public bool CanResolve(Type resolveType, string name, ResolveOptions options)
        {
            lock (_lock)
            {
                return _registrations.ContainsKey((resolveType, name ?? string.Empty))
                    || (options.NamedResolutionFailureAction != NamedResolutionFailureActions.Fail
                        && _registrations.ContainsKey((resolveType, string.Empty)));
            }
        }

        /// <summary>
        /// With allowNonSpecific the unnamed registration is included, otherwise only the named
        /// ones are returned.
        /// </summary>
        public IEnumerable<T> ResolveAll<T>(bool allowNonSpecific = true) where T : class
        {
            return ResolveAll(typeof(T), allowNonSpecific).Cast<T>();
        }

        public IEnumerable<object> ResolveAll(Type resolveType, bool allowNonSpecific = true)
        {
            List<Factory> factories;
            lock (_lock)
            {
                factories = _registrations
                    .Where(r => r.Key.Item1 == resolveType && (allowNonSpecific || r.Key.Item2.Length > 0))
                    .Select(r => r.Value)
                    .ToList();
            }

            return factories.Select(f => Build(f, NamedParameterOverloads.Default)).ToList();
        }

        /// <summary>
        /// Drops every registration and disposes the singletons the container built; the
        /// container can be filled again afterwards.
        /// </summary>
        public void Dispose()
        {
            List<Factory> factories;
            lock (_lock)
            {
                factories = _registrations.Values.ToList();
                _registrations.Clear();
            }

            foreach (var factory in factories.Where(f => f.OwnsInstance))
            {
                (factory.Instance as IDisposable)?.Dispose();
            }
        }

        private void Store(Type registerType, string name, Factory factory)
        {
            lock (_lock)
            {
                _registrations[(registerType, name ?? string.Empty)] = factory;
            }
        }

        private object Resolve(Type resolveType, string name, NamedParameterOverloads parameters)
        {
            if (resolveType == null) throw new ArgumentNullException(nameof(resolveType));

            Factory factory;
            lock (_lock)
            {
                if (!_registrations.TryGetValue((resolveType, name ?? string.Empty), out factory) && !string.IsNullOrEmpty(name))
                {
                    _registrations.TryGetValue((resolveType, string.Empty), out factory);
                }
            }

            if (factory != null)
            {
                return Build(factory, parameters);
            }

            if (resolveType.IsGenericType && resolveType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                var elementType = resolveType.GetGenericArguments()[0];
                var items = ResolveAll(elementType).ToList();
                var array = Array.CreateInstance(elementType, items.Count);
                for (var i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }

            // A Func<T> request gets no lazy factory in this stub, unlike TinyIoC, which supplies
            // one automatically; here the delegate type goes through Construct like any other
            // class.
            if (resolveType.IsClass && !resolveType.IsAbstract && resolveType != typeof(string))
            {
                return Construct(resolveType, parameters);
            }

            throw new TinyIoCResolutionException(resolveType);
        }

        private object Build(Factory factory, NamedParameterOverloads parameters)
        {
            if (!factory.Singleton)
            {
                return Construct(factory.ImplementationType, parameters);
            }

            lock (factory)
            {
                if (factory.Instance == null)
                {
                    factory.Instance = Construct(factory.ImplementationType, parameters);
                    factory.OwnsInstance = true;
                }
                return factory.Instance;
            }
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be supplied; each
        /// parameter comes from the named overloads or is resolved.
        /// </summary>
        private object Construct(Type implementationType, NamedParameterOverloads parameters)
        {
            var constructors = implementationType.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);

            Exception lastError = null;
            foreach (var constructor in constructors)
            {
                object[] arguments;
                try
                {
                    arguments = constructor.GetParameters()
                        .Select(p => parameters.TryGetValue(p.Name, out var value) ? value : Resolve(p.ParameterType, string.Empty, NamedParameterOverloads.Default))
                        .ToArray();
                }
                catch (TinyIoCResolutionException e)
                {
                    lastError = e;
                    continue;
                }

                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e)
                {
                    throw new TinyIoCResolutionException(implementationType, e.InnerException);
                }
            }

            throw new TinyIoCResolutionException(implementationType, lastError);
        }
    }
}
