using System;

namespace TordeRia.DependencyInjection
{
    /// <summary>
    /// Binds a concrete type to itself.
    /// </summary>
    public class TypeBinder : IBindingProvider
    {
        private readonly Type _type;
        private readonly BindingBehavior _behavior;

        /// <summary>
        /// Transient by default: a new instance on each resolve.
        /// </summary>
        public TypeBinder(Type type)
            : this(type, BindingBehavior.Transient)
        {
        }

        public TypeBinder(Type type, BindingBehavior behavior)
        {
            Ensure.ArgumentNotNull(type, "type");
            _type = type;
            _behavior = behavior;
        }

        public string Name
        {
            // The short type name, so types from different namespaces can report the same name.
            get { return _type.Name; }
        }

        public BindingScopes Scope
        {
            get { return BindingScopes.All; }
        }

        public void LoadBindings(ISpecificBinder binder)
        {
            Ensure.ArgumentNotNull(binder, "binder");
            binder.BindType(_type, _behavior);
        }
    }

    /// <summary>
    /// Binds T to the type that resolves it.
    /// </summary>
    public class TypeBinder<T> : IBindingProvider
    {
        private readonly Type _typeToResolve;
        private readonly BindingBehavior _behavior;

        public TypeBinder(Type typeToResolve, BindingBehavior behavior)
        {
            Ensure.ArgumentNotNull(typeToResolve, "typeToResolve");
            _typeToResolve = typeToResolve;
            _behavior = behavior;
        }

        public string Name
        {
            // Named after T, not the implementing type, so every TypeBinder for the same T reports
            // the same name.
            get { return typeof(T).Name; }
        }

        public BindingScopes Scope
        {
            get { return BindingScopes.All; }
        }

        public void LoadBindings(ISpecificBinder binder)
        {
            Ensure.ArgumentNotNull(binder, "binder");
            // Uses the Bind overload without the multiple-bindings argument, unlike
            // AssemblyBinder.
            binder.Bind(typeof(T), _typeToResolve, _behavior);
        }
    }
}
