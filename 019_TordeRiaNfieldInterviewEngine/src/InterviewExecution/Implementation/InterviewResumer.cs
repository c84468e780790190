/*
 * Replays a saved interview to bring it back to the screen where it stopped. Resume loads the
 * stored random numbers and future answers, then renders screens forward one at a time. After each
 * screen it validates the replayed answers, stores them into the question data and remembers them
 * by block runtime id. It stops on an invalid screen, on the block whose runtime id matches the
 * saved one, or when IsResuming is cleared. StopResuming, reached through finally, writes the
 * remembered answers back into the answer history and ends resume mode.
 */
#region

using System.Collections.Generic;
using System.ServiceModel;
using TordeRia.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal sealed class InterviewResumer : IInterviewResumer
    {
        internal IExecutionContext ExecutionContext;
        
        /// <summary>
        /// Keyed by block runtime id; Dictionary.Add throws if the same runtime id is stored twice.
        /// </summary>
        private readonly IDictionary<string, InterviewData> _answerEncountered = new Dictionary<string, InterviewData>();
        private IAnswerHistory _answerHistory;
        private IInterviewDataConstraintValidator _validator;
        private IPosition _position;
        private IExecutingBlockContainer _executingBlockContainer;
        private IInterviewQuestionData _interviewQuestionData;
        private IRandomizer _randomizer;
        private IScreenRenderer _screenRenderer;

        /// <summary>
        /// The extensions are resolved at the start of each Resume rather than in Attach, and
        /// Detach clears them again.
        /// </summary>
        private void InitializeMembers()
        {
            _answerHistory = ExecutionContext.GetExtension<IAnswerHistory>();
            _validator = ExecutionContext.GetExtension<IInterviewDataConstraintValidator>();
            _position = ExecutionContext.GetExtension<IPosition>();
            _executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>();
            _interviewQuestionData = ExecutionContext.GetExtension<IInterviewQuestionData>();
            _randomizer = ExecutionContext.GetExtension<IRandomizer>();
            _screenRenderer = ExecutionContext.GetExtension<IScreenRenderer>();
        }

        /// <summary>
        /// Returns true to stop the replay, either because the answers fail validation and the
        /// screen must be shown for correction, or because the block's runtime id equals the saved
        /// one. Answers are stored and remembered only when valid and non-null.
        /// </summary>
        private bool CheckIfThisIsTheBlockToResumeFrom(string lastRuntimeId)
        {
            var position = _position.Current;
            var interviewData = _answerHistory.Current;
            if (!_validator.IsValid(interviewData))
                return true;
            var runtimeId = _executingBlockContainer.GetRuntimeId(position.Block);
            if (interviewData != null)
            {
                _interviewQuestionData.StoreAnswers(interviewData, position.ChangeHistory);
                _answerEncountered.Add(runtimeId, interviewData);
            }
            return lastRuntimeId == runtimeId;
        }

        /// <summary>
        /// Each remembered answer set is reapplied with its runtime id, then the saved current data
        /// is applied last, so Current ends as it was before the loop.
        /// </summary>
        private void UpdateAnswers(IEnumerable<KeyValuePair<string, InterviewData>> answerEncountered)
        {
            var currentData = _answerHistory.Current;
            foreach (var item in answerEncountered)
                _answerHistory.UpdateCurrent(item.Value, item.Key);
            _answerHistory.UpdateCurrent(currentData);
        }

        public Screen Resume(IResumeData resumeData)
        {
            Ensure.ArgumentNotNull(resumeData, "resumeData");

            InitializeMembers();

            // Carries the time already spent in earlier contacts into this session.
            ExecutionContext.SecondsFromPreviousContacts = resumeData.InterviewDuration;

            _randomizer.FutureNumbers = resumeData.FutureRandomNumbers;
            _answerHistory.InitializeForResume(resumeData.FutureAnswers);

            // Set before the loop because rendering may call StopResuming to end it; the flag is
            // checked both before and after each render.
            IsResuming = true;

            Screen screen = null;
            try
            {
                while (IsResuming)
                {
                    screen = _screenRenderer.RenderScreenByMovingForward();
                    // Links the replayed answer entry to the screen it belongs to.
                    if (_answerHistory.Current != null && screen != null)
                        _answerHistory.Current.ScreenId = screen.ScreenId;

                    // When rendering ended resume mode, the answers for that screen are neither
                    // validated nor stored.
                    if (!IsResuming)
                        break;

                    if (CheckIfThisIsTheBlockToResumeFrom(resumeData.LastRuntimeId))
                        break;
                }
            }
            finally
            {
                // Runs on exceptions too; if resume mode already ended, the IsResuming check makes
                // this call do nothing.
                StopResuming();
            }
            // The last rendered screen, which can be null.
            return screen;
        }

        public bool IsResuming { get; private set; }

        public void StopResuming()
        {
            if (!IsResuming)
                return;

            UpdateAnswers(_answerEncountered);
            IsResuming = false;
        }

        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            ExecutionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            ExecutionContext = null;
            _answerHistory = null;
            _validator = null;
            _position = null;
            _executingBlockContainer = null;
            _interviewQuestionData = null;
            _randomizer = null;
            _screenRenderer = null;
        }
    }
}
