/*
 * A public storage back end for serialized interview state. It saves, retrieves, deletes and
 * checks for a byte array keyed by StateType and IInterviewStateKey, and metadata is passed only
 * when saving.
 */
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Unlike most interfaces here it is public, so storage strategies can be supplied from outside
    /// this assembly.
    /// </summary>
    public interface IInterviewStateStorageStrategy
    {
        Task SaveDataAsync(StateType stateType, IInterviewStateKey stateKey, byte[] interviewState, InterviewStateMetadata metadata, CancellationToken cancellationToken);
        Task<byte[]> RetrieveDataAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken);
        Task DeleteAsyncForType(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken);
        Task<bool> ExistsAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken);
    }
}
