using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Keeps an interview's serialized state and its resume data through the host's
    /// IInterviewStateStorageStrategy, under the interview's state key.
    /// </summary>
    [Binding(typeof(IExtension<IInterview>), AllowMultipleBindings = true)]
    internal sealed class InterviewExecutionStorage : IInterviewExecutionStorage
    {
        private readonly IInterviewStateStorageStrategy _storageStrategy;
        private readonly ISerializationHelper _serializationHelper;
        private readonly IResumeDataFactory _resumeDataFactory;
        private IInterview _interview;

        public InterviewExecutionStorage(IInterviewStateStorageStrategy storageStrategy, ISerializationHelper serializationHelper, IResumeDataFactory resumeDataFactory)
        {
            Ensure.ArgumentNotNull(storageStrategy, "storageStrategy");
            Ensure.ArgumentNotNull(serializationHelper, "serializationHelper");
            Ensure.ArgumentNotNull(resumeDataFactory, "resumeDataFactory");

            _storageStrategy = storageStrategy;
            _serializationHelper = serializationHelper;
            _resumeDataFactory = resumeDataFactory;
        }

        /// <summary>
        /// Valid only between Attach and Detach. Before Attach the key is null, and the attached
        /// interview must also implement IInterviewStateKey.
        /// </summary>
        private IInterviewStateKey StateKey => (IInterviewStateKey)_interview;

        public void Attach(IInterview owner)
        {
            _interview = owner;
        }

        public void Detach(IInterview owner)
        {
            // Clears the owner whichever interview is passed.
            _interview = null;
        }

        public async Task SaveAsync(IInterviewStateProvider provider, CancellationToken cancellationToken)
        {
            // The full state goes through the serialization helper. Resume data instead serializes
            // itself in SaveResumeDataAsync. Both are stored under the same key and metadata.
            var state = await _serializationHelper.SerializeAsync(provider.StateProvider);
            await _storageStrategy.SaveDataAsync(StateType.Serialized, StateKey, state, provider.Metadata, cancellationToken);
        }

        public Task SaveResumeDataAsync(IInterviewStateProvider provider, CancellationToken cancellationToken)
        {
            return _storageStrategy.SaveDataAsync(StateType.ResumeData, StateKey, provider.ResumeData.Serialize(), provider.Metadata, cancellationToken);
        }

        public async Task RestoreAsync(IInterviewStateRestorer restorer, InterviewRestoreStrategy restoreStrategy, CancellationToken cancellationToken)
        {
            // Only FromResumeData replays through the async restorer. Every other strategy reads
            // the serialized full state.
            if (restoreStrategy == InterviewRestoreStrategy.FromResumeData)
            {
                var data = await _storageStrategy.RetrieveDataAsync(StateType.ResumeData, StateKey, cancellationToken);
                // A fresh resume data object is filled from the stored payload, so nothing from an
                // earlier restore carries over.
                var resumeData = _resumeDataFactory.CreateResumeData();
                resumeData.Deserialize(data);
                await restorer.RestoreAsync(resumeData, cancellationToken);
                return;
            }

            var state = await _storageStrategy.RetrieveDataAsync(StateType.Serialized, StateKey, cancellationToken);
            // Deserializing needs the attached interview's survey, so this fails unless Attach has
            // run.
            var stateProvider = await _serializationHelper.DeserializeAsync<StateProvider>(_interview.Survey, state);
            restorer.Restore(stateProvider);
        }

        public Task DeleteAsyncForType(StateType type, CancellationToken cancellationToken)
        {
            return _storageStrategy.DeleteAsyncForType(type, StateKey, cancellationToken);
        }

        public Task<bool> StateStorageExistsAsync(CancellationToken cancellationToken)
        {
            // Each state type has its own existence check: this one is the full state, and the
            // next is resume data.
            return _storageStrategy.ExistsAsync(StateType.Serialized, StateKey, cancellationToken);
        }

        public Task<bool> ResumeDataStorageExistsAsync(CancellationToken cancellationToken)
        {
            return _storageStrategy.ExistsAsync(StateType.ResumeData, StateKey, cancellationToken);
        }
    }
}
