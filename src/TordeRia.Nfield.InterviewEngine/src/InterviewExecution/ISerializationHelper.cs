/*
 * Serializes objects to byte arrays asynchronously; deserializing to T takes an ISurvey alongside
 * the serialized bytes.
 */
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface ISerializationHelper
    {
        Task<byte[]> SerializeAsync (object value);
        Task<T> DeserializeAsync<T> (ISurvey survey, byte[] serializedObjectGraph);
    }
}
