/*
 * Declares a resolver that binds types, with an optional multiple-binding flag and a bool result,
 * or binds ready instances. It resolves class types by generic argument or by a Type.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.DependencyInjection
{
    internal interface IDependencyResolver
    {
        bool AddTypeBinding(Type typeToBind, Type typeToResolve, BindingBehavior bindingBehaviour, bool allowMultipleBinding = false);

        void AddInstanceBinding<T>(T instance) where T : class;

        T Resolve<T>() where T : class;

        T Resolve<T>(Type type) where T : class;
    }
}
