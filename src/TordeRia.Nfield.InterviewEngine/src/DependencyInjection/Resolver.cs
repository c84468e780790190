/*
 * Wraps a SimpleInjector container behind IDependencyResolver. A class tagged with a state
 * handling or mode attribute is bound only when the engine options exist and match the tag. Single
 * bindings go straight into the container as transient or singleton. Bindings marked for multiple
 * registration wait in a list until RegisterInterfacesWithMultipleBindings registers them as
 * collections and drops the list. Disposing the resolver disposes the container.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using SimpleInjector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    internal class Resolver : DisposableObject, IDependencyResolver
    {
        private readonly Engine _engine;
        private readonly Container _container;
        public bool RequireBootstrapSeen { get; private set; }
        private List<TypeBinding> _multiInstanceTypes = new List<TypeBinding>();

        public Resolver(Engine engine)
        {
            _engine = engine;
            _container = new Container();
            // No automatic verification on first resolve; Verify can still be called explicitly.
            _container.Options.EnableAutoVerification = false;
            // Lets concrete classes that were never registered still be resolved.
            _container.Options.ResolveUnregisteredConcreteTypes = true;
        }

        public bool AddTypeBinding(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehaviour, bool allowMultipleBinding)
        {
            var handlingAttribute = typeToResolve.GetCustomAttribute<EngineStateHandlingAttribute>();
            // With null options every tagged class is rejected; untagged classes pass this check.
            if (handlingAttribute != null && (_engine.Options == null || handlingAttribute.EngineStateHandling != _engine.Options.EngineStateHandling))
            {
                return false;
            }

            var modeAttribute = typeToResolve.GetCustomAttribute<EngineModeAttribute>();
            if (modeAttribute != null && (_engine.Options == null || modeAttribute.EngineMode != _engine.Options.EngineMode))
            {
                return false;
            }

            if (allowMultipleBinding)
            {
                if (typeToBind == typeof(IRequireBootstrap))
                {
                    // Records that some IRequireBootstrap exists so initialization resolves that
                    // collection only when needed.
                    RequireBootstrapSeen = true;
                }
                _multiInstanceTypes.Add(new TypeBinding()
                {
                    TypeToBind = typeToBind,
                    TypeToResolve = typeToResolve,
                    Behavior = bindingBehaviour
                });

                return true;
            }

            switch (bindingBehaviour)
            {
                case BindingBehavior.Transient:
                    _container.Register(typeToBind, typeToResolve);
                    break;

                case BindingBehavior.Singleton:
                    _container.RegisterSingleton(typeToBind, typeToResolve);
                    break;
            }

            return true;
        }

        public void AddInstanceBinding<T>(T instance) where T : class
        {
            // A null instance is ignored without registering anything.
            if (instance == null)
            {
                return;
            }

            _container.RegisterInstance(instance);
        }

        public T Resolve<T>() where T : class
        {
            return _container.GetInstance<T>();
        }

        public T Resolve<T>(Type type) where T : class
        {
            // Casting through object lets the untyped result be converted to T, throwing
            // InvalidCastException when the instance is not a T.
            return (T)(object)_container.GetInstance(type);
        }

        public void RegisterInterfacesWithMultipleBindings()
        {
            // Groups by contract type, so three bindings to the same interface become one
            // collection of three registrations.
            IEnumerable<IGrouping<Type, TypeBinding>> group = _multiInstanceTypes.GroupBy(x => x.TypeToBind);
            foreach (var bindings in group)
            {
                _container.Collection.Register(bindings.Key, bindings.Select(a => BuildRegistration(_container, a)));
            }

            // Once null, a later multiple binding would hit a null list, so this must run after
            // all bindings are added.
            _multiInstanceTypes = null;
        }

        public void Verify()
        {
            _container.Verify();
        }

        private static Registration BuildRegistration(Container container, TypeBinding typeBinding)
        {
            // Singleton behavior maps to a singleton lifestyle; any other value gives a transient
            // one.
            var lifestyle = typeBinding.Behavior == BindingBehavior.Singleton
                            ? Lifestyle.Singleton
                            : Lifestyle.Transient;
            var registration = lifestyle.CreateRegistration(typeBinding.TypeToResolve, container);
            return registration;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _container.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
