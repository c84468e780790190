/*
 * Asynchronously stores, deletes and reads answer data for CAPI interviews through an
 * IInterviewStateProvider.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewAnswerDataStorage
    {
        Task StoreDataCapiAsync(IInterviewStateProvider interviewStateProvider, CancellationToken cancellationToken);
        /// <summary>
        /// Temporary data has its own store and delete calls, kept apart from the final
        /// StoreDataCapiAsync.
        /// </summary>
        Task StoreTempCapiInterviewDataAsync(IInterviewStateProvider interviewStateProvider, CancellationToken cancellationToken);
        Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken);
        Task<IInterviewAnswerData> GetInterviewAnswerDataAsync(CancellationToken cancellationToken);
    }
}
