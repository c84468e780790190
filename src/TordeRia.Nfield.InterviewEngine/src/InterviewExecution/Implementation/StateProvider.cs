/*
 * Holds one state object per state type for an interview, creating each one on first request
 * through the dependency resolver. The objects are kept in a registry that is serialized with
 * protobuf. The parameterless constructor is used by deserialization and takes its resolver from a
 * static holder.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IStateProvider))]
#pragma warning disable CA1001 // Types that own disposable fields should be disposable
    [ProtoContract(AsReferenceDefault = true)]
    internal class StateProvider : IStateProvider
#pragma warning restore CA1001 // Types that own disposable fields should be disposable
    {
        private readonly IDependencyResolver _dependencyResolver;

        [ProtoMember(1)] private readonly IDictionary<Type, IState> _registry;

        internal StateProvider() : this(ProtobufDeserializationStatic.Resolver)
        {
        }

        public StateProvider(IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver;
            _registry = new Dictionary<Type, IState>();
        }

        public T GetState<T>() where T : class, IState
        {
            var type = typeof(T);
            // An entry under typeof(T) that is not a T throws InvalidOperationException instead of
            // returning null.
            if (_registry.ContainsKey(type))
            {
                return _registry[type] as T ?? throw new InvalidOperationException("Invalid state type.");
            }

            // Whatever the resolver returns is stored, even null. A stored null later hits the
            // throw above, because null as T yields null.
            var result = _dependencyResolver.Resolve<T>();
            _registry[type] = result;

            return result;
        }
    }
}
