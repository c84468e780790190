/*
 * Stores, reads back and deletes serialized interview state as bytes, keyed by an interview state
 * key, with metadata passed on store.
 */
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine
{
    public interface IInterviewStateStorage
    {
        StorageType StorageType { get; }

        StateType StateType { get; }
        Task StoreAsync(IInterviewStateKey interviewStateKey, byte[] state, InterviewStateMetadata stateMetadata);
        Task<byte[]> RetrieveAsync(IInterviewStateKey interviewStateKey);
        Task DeleteAsync(IInterviewStateKey interviewStateKey);
    }
}
