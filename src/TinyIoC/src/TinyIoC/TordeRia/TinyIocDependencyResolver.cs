namespace TinyIoC.TordeRia
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using global::TordeRia;
    using global::TordeRia.DependencyInjection;

    /// <summary>
    /// TinyIoC implementation of the <see cref="IDependencyResolver"/>
    /// </summary>
    internal class TinyIocDependencyResolver : DisposableObject, IDependencyResolver
    {
        #region Overrides of DisposableObject

        /// <summary>
        /// Disposes the shared process-wide container, so every resolver using
        /// TinyIoCContainer.Current loses its registrations, not just this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TinyIoCContainer.Current.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Keys must be strings; a non-string key throws InvalidCastException in the foreach. An
        /// empty dictionary yields empty overloads.
        /// </summary>
        private static NamedParameterOverloads ConvertConstructorArguments(IDictionary arguments)
        {
            var args = new NamedParameterOverloads();
            foreach (string key in arguments.Keys)
            {
                args.Add(key, arguments[key]);
            }
            return args;
        }

        #region IDependencyResolver implementation

        /// <summary>
        /// Adds additional supplied bindings
        /// </summary>
        /// <param name="providers">The additional bindings providers</param>
        public IDependencyResolver AddBindings(params IBindingProvider[] providers)
        {
            Ensure.ArgumentNotNull(providers, "providers");

            foreach (IBindingProvider provider in providers)
            {
                // Each provider gets its own binder, but all binders write to the same global
                // container.
                provider.LoadBindings(new TinyIoCBinder());
            }
            return this;
        }

        /// <summary>
        /// Resolves a dependency of a given type
        /// </summary>
        public T Resolve<T>() where T : class
        {
            // All resolution goes through the shared static container, so no per-resolver state
            // exists.
            return TinyIoCContainer.Current.Resolve<T>();
        }
        /// <summary>
        /// Resolves a dependency of a given type and key
        /// </summary>
        public T Resolve<T>(string key) where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>(key);
        }
        /// <summary>
        /// Resolves a dependency of a given type
        /// </summary>
        public T Resolve<T>(Type type) where T : class
        {
            // The cast throws InvalidCastException when the resolved object is not a T.
            return (T)TinyIoCContainer.Current.Resolve(type);
        }
        /// <summary>
        /// Resolves a dependency of a given type and key
        /// </summary>
        public T Resolve<T>(Type type, string key) where T : class
        {
            return (T)TinyIoCContainer.Current.Resolve(type, key);
        }

        /// <summary>
        /// Resolves a dependency with a specified constructor argument
        /// </summary>
        public T ResolveWithInjectedArgument<T>(string argument, object value) where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>(new NamedParameterOverloads{{ argument, value }});
        }
        /// <summary>
        /// Resolves a dependency with specified constructor arguments
        /// </summary>
        public T ResolveWithInjectedArguments<T>(IDictionary arguments) where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>(ConvertConstructorArguments(arguments));
        }

        /// <summary>
        /// Resolves a dependency with a specified type and constructor argument
        /// </summary>
        public T ResolveWithInjectedArgument<T>(Type type, string argument, object value) where T : class
        {
            return (T)TinyIoCContainer.Current.Resolve(
                type, new NamedParameterOverloads { { argument, value } });
        }
        /// <summary>
        /// Resolves a dependency with a specified type and constructor arguments
        /// </summary>
        public T ResolveWithInjectedArguments<T>(Type type, IDictionary arguments) where T : class
        {
            return (T)TinyIoCContainer.Current.Resolve(type, ConvertConstructorArguments(arguments));
        }

        /// <summary>
        /// Resolves all dependencies of a given type
        /// </summary>
        public IEnumerable<T> ResolveAll<T>() where T : class
        {
            return TinyIoCContainer.Current.ResolveAll<T>();
        }
        /// <summary>
        /// Resolves all dependencies of a given type
        /// </summary>
        public IEnumerable<object> ResolveAll(Type type)
        {
            return TinyIoCContainer.Current.ResolveAll(type);
        }
        /// <summary>
        /// Resolves all dependencies of a given type
        /// </summary>
        public IEnumerable<T> ResolveAll<T>(string key) where T : class
        {
            // A named registration is unique per type, so at most one instance matches the key.
            var options = new ResolveOptions { NamedResolutionFailureAction = NamedResolutionFailureActions.Fail };
            return TinyIoCContainer.Current.CanResolve<T>(key, options)
                ? new[] { TinyIoCContainer.Current.Resolve<T>(key, options) }
                : new T[0];
        }
        /// <summary>
        /// Resolves all dependencies of a given type
        /// </summary>
        public IEnumerable<object> ResolveAll(Type type, string key)
        {
            // As above, at most the one registration with the given key is returned.
            var options = new ResolveOptions { NamedResolutionFailureAction = NamedResolutionFailureActions.Fail };
            return TinyIoCContainer.Current.CanResolve(type, key, options)
                ? new[] { TinyIoCContainer.Current.Resolve(type, key, options) }
                : new object[0];
        }

        /// <summary>
        /// Tries to resolve a dependency of a given type. If a resolution cannot be done, default(T) is returned instead
        /// </summary>
        public T TryResolve<T>() where T : class
        {
            // Every exception is swallowed, including failures inside the resolved type's
            // constructor, not only a missing registration.
            try
            {
                return Resolve<T>();
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Tries to resolve a dependency of a given type. If a resolution cannot be done, default(T) is returned instead
        /// </summary>
        public T TryResolve<T>(Type type) where T : class
        {
            // A failed cast to T also ends here and yields null.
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
    }
}
