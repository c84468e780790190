namespace TinyIoC.TordeRia
{
    using System;

    using Serilog;

    using global::TordeRia;
    using global::TordeRia.DependencyInjection;
    using global::TordeRia.Logging;

    /// <summary>
    /// TinyIoC implementation of <see cref="ISpecificBinder"/>
    /// </summary>
    internal sealed class TinyIoCBinder : ISpecificBinder
    {
        /// <summary>
        /// Scoped to this binder's type so binding messages can be filtered by source.
        /// </summary>
        private readonly ILogger _log;

        public TinyIoCBinder()
        {
            _log = Logger.ForContext(GetType());
        }

        /// <summary>
        /// Binds a type according to the specified binding behavior
        /// </summary>
        public void Bind(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior)
        {
            Ensure.ArgumentNotNull(typeToBind, "typeToBind");
            Ensure.ArgumentNotNull(typeToResolve, "typeToResolve");

            _log.Verbose(
                "Binding '{0}' to '{1}' using {2} behaviour",
                typeToBind.Name,
                typeToResolve.Name,
                bindingBehavior);

            // Any behaviour other than Singleton falls through to a new instance per resolve.
            if (bindingBehavior == BindingBehavior.Singleton)
            {
                TinyIoCContainer.Current.Register(typeToBind, typeToResolve).AsSingleton();
            }
            else
            {
                TinyIoCContainer.Current.Register(typeToBind, typeToResolve).AsMultiInstance();
            }
        }

        /// <summary>
        /// Binds a type according to the specified binding behavior
        /// </summary>
        public void Bind(
            Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior, bool allowMultipleBindings)
        {
            // Only typeToResolve is checked here because its Name is read for the key; the
            // overload called next checks typeToBind.
            Ensure.ArgumentNotNull(typeToResolve, "typeToResolve");

            // Multiple bindings are kept apart by keying each one on the implementation's simple
            // type name, so two implementations sharing a Name overwrite each other under the same
            // key.
            if (allowMultipleBindings)
            {
                string key = typeToResolve.Name;
                Bind(typeToBind, typeToResolve, bindingBehavior, key);
            }
            else
            {
                Bind(typeToBind, typeToResolve, bindingBehavior);
            }
        }

        /// <summary>
        /// Binds a type according to the specified binding behavior
        /// </summary>
        public void Bind(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior, string key)
        {
            Ensure.ArgumentNotNull(typeToBind, "typeToBind");
            Ensure.ArgumentNotNull(typeToResolve, "typeToResolve");

            // The placeholders are numbered out of argument order: {3} is the key and {2} the
            // behaviour.
            _log.Verbose(
                "Binding '{0}' to '{1}' on key '{3}' using {2} behaviour",
                typeToBind.Name,
                typeToResolve.Name,
                bindingBehavior,
                key);

            if (bindingBehavior == BindingBehavior.Singleton)
            {
                TinyIoCContainer.Current.Register(typeToBind, typeToResolve, key).AsSingleton();
            }
            else
            {
                TinyIoCContainer.Current.Register(typeToBind, typeToResolve, key).AsMultiInstance();
            }
        }

        /// <summary>
        /// Binds a type according to the specified binding behavior
        /// </summary>
        public void Bind(
            Type typeToBind, Type typeToResolve, BindingBehavior bindingBehavior, string key, bool allowMultipleBindings)
        {
            // Combining an explicit key with multiple bindings is rejected outright.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Binds the specified list of types to the type to resolve.
        /// </summary>
        /// <remarks>
        /// This is used for binding IEnumerable instances
        /// </remarks>
        public void Bind(Type typeToResolve, params Type[] typeToBind)
        {
            // Binding a list of types for enumerable resolution is rejected outright.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Binds a type to a specified instance
        /// </summary>
        public void BindInstance(Type typeToBind, object instanceToResolve)
        {
            Ensure.ArgumentNotNull(typeToBind, "typeToBind");
            Ensure.ArgumentNotNull(instanceToResolve, "instanceToResolve");

            _log.Verbose(
                "Binding '{0}' to an instance of '{1}'", typeToBind.Name, instanceToResolve.GetType().Name);

            TinyIoCContainer.Current.Register(typeToBind, instanceToResolve);
        }

        /// <summary>
        /// Binds a type to a specified instance
        /// </summary>
        public void BindInstance(Type typeToBind, object instanceToResolve, bool allowMultipleBindings)
        {
            Ensure.ArgumentNotNull(typeToBind, "typeToBind");
            Ensure.ArgumentNotNull(instanceToResolve, "instanceToResolve");

            // The key is the instance's runtime type name, not typeToBind's name, so two instances
            // of one class collide on the same key.
            string key = instanceToResolve.GetType().Name;
            _log.Verbose("Binding '{0}' to instance of '{1}'", typeToBind.Name, key);

            // Without multiple bindings the instance is registered unkeyed, replacing the default
            // registration for typeToBind.
            if (allowMultipleBindings)
            {
                TinyIoCContainer.Current.Register(typeToBind, instanceToResolve, key);
            }
            else
            {
                TinyIoCContainer.Current.Register(typeToBind, instanceToResolve);
            }
        }

        /// <summary>
        /// Binds a type to a specified instance
        /// </summary>
        public void BindInstance<T>(T instance) where T : class
        {
            Ensure.ArgumentNotNull(instance, "instance");

            _log.Verbose("Binding '{0}' to instance of '{1}'", typeof(T).Name, instance.GetType().Name);

            // Registers against the static type T, not the instance's runtime type.
            TinyIoCContainer.Current.Register(instance);
        }

        /// <summary>
        /// Binds a type to a specified instance
        /// </summary>
        public void BindInstance<T>(T instance, bool replaceExistingBinding) where T : class
        {
            // replaceExistingBinding is ignored; the plain registration is used either way.
            BindInstance(instance);
        }

        /// <summary>
        /// Binds a type to itself. This is used when binding concrete, undecorated and/or unversioned classes
        /// </summary>
        public void BindType(Type typeToBind, BindingBehavior bindingBehavior)
        {
            Ensure.ArgumentNotNull(typeToBind, "typeToBind");

            _log.Verbose("Binding '{0}' to self using {1} behaviour", typeToBind.Name, bindingBehavior);

            if (bindingBehavior == BindingBehavior.Singleton)
            {
                TinyIoCContainer.Current.Register(typeToBind).AsSingleton();
            }
            else
            {
                TinyIoCContainer.Current.Register(typeToBind).AsMultiInstance();
            }
        }
    }
}
