/*
 * Provides resume state for interviews from local device data only, and supports reading alone.
 * Retrieval prefers the resume bytes in the interview writer's temporary data and falls back to
 * the repository's resume data when those are missing or empty. Store and delete always throw
 * NotSupportedException. The state key is ignored, so every request returns the current
 * interview's data.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using Repositories;

    using Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine;

    [Binding(typeof(IInterviewStateStorage), AllowMultipleBindings = true)]
    internal class InterviewStateStorage : IInterviewStateStorage
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        private readonly IInterviewWriter _interviewWriter;

        public InterviewStateStorage(ICurrentInterviewRepository currentInterviewRepository, IInterviewWriter interviewWriter)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            this._currentInterviewRepository = currentInterviewRepository;
            this._interviewWriter = interviewWriter;
        }

        public StorageType StorageType
        {
            get { return StorageType.Device; }
        }

        public StateType StateType
        {
            get { return StateType.ResumeState; }
        }

        public Task StoreAsync(IInterviewStateKey interviewStateKey, byte[] state, InterviewStateMetadata stateMetadata)
        {
            throw new NotSupportedException();
        }

        public Task<byte[]> RetrieveAsync(IInterviewStateKey interviewStateKey)
        {
            var interviewState = this._interviewWriter.GetInterviewTempData();
            // ToArray copies the resume data into a new array. Missing temp data leaves the array
            // null instead of failing.
            byte[] resumeState = interviewState == null ? null : interviewState.ResumeData.ToArray();

            // For example, temp data holding zero resume bytes counts as empty, just like having
            // no temp data, and the repository copy is used instead.
            if (resumeState == null || resumeState.Length == 0)
            {
                resumeState = this._currentInterviewRepository.GetResumeData();
            }

            // No asynchronous work is done. The bytes are returned in an already completed task.
            return Task.FromResult(resumeState);
        }

        public Task DeleteAsync(IInterviewStateKey interviewStateKey)
        {
            throw new NotSupportedException();
        }
    }
}
