/*
 * Declares binding registration. A type to bind is mapped to a type to resolve under a
 * BindingBehavior, optionally with a string key and a flag that allows several bindings for one
 * type, or it is mapped directly to a ready instance.
 */
using System;

namespace TordeRia.DependencyInjection
{
    public interface ISpecificBinder
    {
        void Bind(Type typeToBind,
            Type typeToResolve,
            BindingBehavior bindingBehavior);

        /// <summary>
        /// Unlike the other overloads, this one takes the resolved type first, followed by any
        /// number of types to bind.
        /// </summary>
        void Bind(Type typeToResolve,
            params Type[] typeToBind);

        void Bind(Type typeToBind,
            Type typeToResolve,
            BindingBehavior bindingBehavior,
            bool allowMultipleBindings);

        void Bind(Type typeToBind,
            Type typeToResolve,
            BindingBehavior bindingBehavior,
            string key);

        void Bind(Type typeToBind,
            Type typeToResolve,
            BindingBehavior bindingBehavior,
            string key,
            bool allowMultipleBindings);

        void BindInstance(Type typeToBind,
            object instanceToResolve);

        void BindInstance(Type typeToBind,
            object instanceToResolve,
            bool allowMultipleBindings);

        void BindInstance<T>(T instance)
                where T : class;

        void BindInstance<T>(T instance,
            bool replaceExistingBinding)
                where T : class;

        void BindType(Type typeToBind,
            BindingBehavior bindingBehavior);
    }
}
