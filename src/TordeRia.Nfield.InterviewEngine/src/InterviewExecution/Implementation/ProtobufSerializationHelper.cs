/*
 * Serializes object graphs with protobuf-net into byte arrays and reads them back. Both directions
 * run synchronously and return already completed tasks.
 */
using System.IO;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(ISerializationHelper), Behavior = BindingBehavior.Singleton)]
    internal class ProtobufSerializationHelper : ISerializationHelper
    {
        private readonly IDependencyResolver _dependencyResolver;

        public ProtobufSerializationHelper(IDependencyResolver dependencyResolver)
        {
            _dependencyResolver = dependencyResolver;
        }

        public Task<byte[]> SerializeAsync(object value)
        {
            byte[] result;
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, value);
                result = ms.ToArray();
            }

            return Task.FromResult(result);
        }

        public Task<T> DeserializeAsync<T>(ISurvey survey, byte[] serializedObjectGraph)
        {
            T value;

            using (var ms = new MemoryStream(serializedObjectGraph))
            {
                // Opens the ambient resolver and survey for this thread around Deserialize, which
                // runs on the same thread. This lets parameterless constructors such as the one in
                // QuestionDataCodes resolve services. The using block closes the scope even if
                // Deserialize throws.
                using (ProtobufDeserializationStatic.MakeAvailable(_dependencyResolver, survey))
                {
                    value = Serializer.Deserialize<T>(ms);
                }

                return Task.FromResult(value);
            }
        }
    }
}
