namespace TordeRia.DependencyInjection
{
    /// <summary>
    /// Binds T to one given instance.
    /// </summary>
    public class InstanceBinder<T> : IBindingProvider where T : class
    {
        private readonly T _instance;

        public InstanceBinder(T instance)
        {
            Ensure.ArgumentNotNull(instance, "instance");
            _instance = instance;
        }

        /// <summary>
        /// When set, the instance takes the place of an earlier binding of T.
        /// </summary>
        public bool ReplaceExistingBinding { get; set; }

        public string Name
        {
            get { return typeof(T).Name; }
        }

        public BindingScopes Scope
        {
            get { return BindingScopes.All; }
        }

        public void LoadBindings(ISpecificBinder binder)
        {
            Ensure.ArgumentNotNull(binder, "binder");
            binder.BindInstance(_instance, ReplaceExistingBinding);
        }
    }

    /// <summary>
    /// Binds T to the instance, replacing whatever T was bound to before.
    /// </summary>
    public class ReplaceInstanceBinder<T> : InstanceBinder<T> where T : class
    {
        public ReplaceInstanceBinder(T instance)
            : base(instance)
        {
            ReplaceExistingBinding = true;
        }
    }
}
