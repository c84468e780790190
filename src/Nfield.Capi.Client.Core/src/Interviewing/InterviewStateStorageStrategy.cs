/*
 * Supplies the interview engine with saved state when it restores an interview. Retrieval prefers
 * the resume data in the interview writer's temp data and falls back to the current-interview
 * repository. Saving and deleting do nothing. The state type and key are ignored, so every request
 * yields the same bytes.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Interviewing
{
    [Binding(typeof(IInterviewStateStorageStrategy))]
    class InterviewStateStorageStrategy : IInterviewStateStorageStrategy
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IInterviewWriter _interviewWriter;

        public InterviewStateStorageStrategy(ICurrentInterviewRepository currentInterviewRepository, IInterviewWriter interviewWriter)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));

            _currentInterviewRepository = currentInterviewRepository;
            _interviewWriter = interviewWriter;
        }
        
        #region IInterviewStateStorageStrategy implementation

        public Task<byte[]> RetrieveDataAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken)
        {
            var tempData = _interviewWriter.GetInterviewTempData();
            var restoreData = tempData?.ResumeData.ToArray();

            // An empty array counts the same as missing temp data: for example, temp data with
            // zero resume bytes falls through to the repository's GetResumeData.
            if (restoreData == null || restoreData.Length == 0)
            {
                restoreData = _currentInterviewRepository.GetResumeData();
            }

            return Task.FromResult(restoreData);
        }

        public async Task<bool> ExistsAsync(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken)
        {
            var data = await RetrieveDataAsync(stateType, stateKey, cancellationToken).ConfigureAwait(false);
            // Reports saved state only when the retrieved array is non-null and holds at least one
            // byte, so an empty resume buffer reads as no state.
            return data != null && data.Length > 0;
        }

        /// <summary>
        /// The resume data is kept by the interview result (CurrentInterviewRepository.StoreData)
        /// and the interview writer's temp data, not here, so saving and deleting have nothing to do.
        /// </summary>
        public Task SaveDataAsync(StateType stateType, IInterviewStateKey stateKey, byte[] interviewState, InterviewStateMetadata metadata, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task DeleteAsyncForType(StateType stateType, IInterviewStateKey stateKey, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}
