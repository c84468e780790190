/*
 * Persists and restores interview state and resume data for an IInterview, deletes stored state by
 * StateType, and checks whether either kind of storage exists.
 */
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// As an IExtension&lt;IInterview&gt; from System.ServiceModel, the storage is attached to an
    /// interview's extension collection.
    /// </summary>
    internal interface IInterviewExecutionStorage : IExtension<IInterview>
    {
        Task SaveAsync(IInterviewStateProvider provider, CancellationToken cancellationToken);
        Task SaveResumeDataAsync(IInterviewStateProvider provider, CancellationToken cancellationToken);
        /// <summary>
        /// Restoring goes through an IInterviewStateRestorer, and the InterviewRestoreStrategy
        /// argument selects how the restore is done.
        /// </summary>
        Task RestoreAsync(IInterviewStateRestorer restorer, InterviewRestoreStrategy restoreStrategy, CancellationToken cancellationToken);
        Task DeleteAsyncForType(StateType type, CancellationToken cancellationToken);
        Task<bool> StateStorageExistsAsync(CancellationToken cancellationToken);
        Task<bool> ResumeDataStorageExistsAsync(CancellationToken cancellationToken);
    }
}
