/*
 * Gives objects built during protobuf deserialization access to a dependency resolver and a survey
 * through per-thread ambient values. MakeAvailable stores both for the calling thread and returns
 * a handle whose Dispose clears them. The Resolver and Survey getters throw
 * InvalidOperationException while nothing is set. Because storage is thread-local, the getters
 * work only on the thread that opened the scope.
 */
using System;
using System.Threading;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    static class ProtobufDeserializationStatic
    {
        sealed class Values
        {
            public Values(IDependencyResolver resolver, ISurvey survey)
            {
                InternalResolver = resolver;
                InternalSurvey = survey;
            }

            public IDependencyResolver InternalResolver { get; }
            public ISurvey InternalSurvey { get; }
        }

        sealed class ClearValues : IDisposable
        {
            public void Dispose()
            {
                _values.Value = null;
            }
        }

        static readonly ThreadLocal<Values> _values = new ThreadLocal<Values>();

        public static IDependencyResolver Resolver
        {
            get
            {
                var result = _values.Value?.InternalResolver;
                
                if (result == null)
                    throw new InvalidOperationException("Can only be used in protobuf deserialization");
                
                return result;
            }
        }

        public static ISurvey Survey
        {
            get
            {
                var result = _values.Value?.InternalSurvey;

                if (result == null)
                    throw new InvalidOperationException("Can only be used in protobuf deserialization");

                return result;
            }
        }

        public static IDisposable MakeAvailable(IDependencyResolver resolver, ISurvey survey)
        {
            _values.Value = new Values(resolver, survey);

            // Disposing sets the thread's values to null instead of restoring earlier ones, so
            // disposing a nested scope also ends the outer one.
            return new ClearValues();
        }
    }
}
