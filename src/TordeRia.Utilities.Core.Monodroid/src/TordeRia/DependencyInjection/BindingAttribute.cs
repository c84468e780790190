using System;

namespace TordeRia.DependencyInjection
{
    /// <summary>
    /// Transient builds a new instance per resolve, Singleton one per container. The other names
    /// are the ones bindings also use for these two lifetimes.
    /// </summary>
    public enum BindingBehavior
    {
        Transient,
        Singleton,

        TransientInstance = Transient,
        MultiInstance = Transient,
        Prototype = Transient,
        Factory = Transient,
        New = Transient,
        AlwaysCreateNewInstance = Transient,
        DoNotReuse = Transient,
        OncePerRequest = Transient,

        SingletonInstance = Singleton,
        SingleInstance = Singleton,
        SingleInstancePerContainer = Singleton,
        Single = Singleton,
        Shared = Singleton,
        WeakSingleton = Singleton,
        PerLifetime = Singleton,
        OncePerScope = Singleton,
        Exclusive = Singleton
    }

    /// <summary>Marks a class to be bound to TypeToBind when its assembly is scanned.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BindingAttribute : Attribute
    {
        /// <summary>
        /// Transient, single binding, every scope unless set otherwise.
        /// </summary>
        public BindingAttribute(Type typeToBind)
            : this(typeToBind, BindingBehavior.Transient)
        {
        }

        public BindingAttribute(Type typeToBind, BindingBehavior behavior)
        {
            TypeToBind = typeToBind;
            Behavior = behavior;
            Scope = BindingScopes.All;
        }

        public Type TypeToBind { get; private set; }

        public BindingBehavior Behavior { get; set; }

        /// <summary>
        /// Adds the class to the collection bound to TypeToBind instead of standing alone.
        /// </summary>
        public bool AllowMultipleBindings { get; set; }

        public BindingScopes Scope { get; set; }
    }

    /// <summary>
    /// Flags: scopes may be combined with bitwise OR, and All is every scope set (0x7F = 0x01
    /// through 0x40 together).
    /// </summary>
    [Flags]
    public enum BindingScopes
    {
        WebInterviewing = 0x01,
        TaskExecutor = 0x02,
        CapiClient = 0x04,
        Manager = 0x08,
        SaaSAdmin = 0x10,
        ManagerApi = 0x20,
        DomainCreator = 0x40,
        All = 0x7F,

        /// <summary>Bound only where background tasks are executed.</summary>
        Global = TaskExecutor,

        /// <summary>Bound only for web interviewing.</summary>
        Scoped = WebInterviewing
    }
}
