using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Replays an interview from its resume data: the random numbers, dates, stopwatch values,
    /// lists and requests drawn before are handed out again, and the screens are rendered forward
    /// with the stored answers until the screen the interview was left on.
    /// </summary>
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class InterviewResumer : ExecutionContextExtensionBase<IInterviewResumer>, IInterviewResumer
    {
        /// <summary>
        /// Answers accepted during replay, keyed by runtime id. A repeated id keeps the latest.
        /// They are written back to the answer history when resuming stops.
        /// </summary>
        private readonly IDictionary<string, InterviewData> _answersEncountered = new Dictionary<string, InterviewData>();

        private IInterviewResumeState ResumeState => ExecutionContext.GetExtension<IInterviewResumeState>();

        public async Task ResumeAsync(IResumeData resumeData, CancellationToken cancellation)
        {
            Ensure.ArgumentNotNull(resumeData, "resumeData");

            var answerHistory = ExecutionContext.GetExtension<IAnswerHistory>();
            var screenRenderer = ExecutionContext.GetExtension<IScreenRenderer>();

            // All recorded values are restored before IsResuming is set and the first screen
            // renders, because rendering draws from these histories.
            ExecutionContext.InterviewStartTime = resumeData.InterviewStartTime;
            ExecutionContext.SecondsFromPreviousContacts = resumeData.InterviewDuration;
            ExecutionContext.GetExtension<IRandomizer>().AllRandomNumbers = resumeData.RandomNumbers;
            // Missing offsets are padded with zeros. For example, 3 dates and 1 offset give
            // offsets [o, 0, 0]. Offsets beyond the last date are dropped.
            ExecutionContext.GetExtension<ILocalDateProvider>().History = (resumeData.LocalDates ?? Enumerable.Empty<System.DateTime>())
                .Zip((resumeData.LocalDateOffsets ?? Enumerable.Empty<int>()).Concat(Enumerable.Repeat(0, int.MaxValue)), (date, offset) => new LocalDateItem { DateTime = date, OffsetInMinutes = offset })
                .ToList();
            ExecutionContext.GetExtension<IStopwatch3Provider>().History = resumeData.Stopwatch3History;
            ExecutionContext.GetExtension<ILfqListProvider>().History = resumeData.LfqLists;
            ExecutionContext.GetExtension<IRequestProvider>().History = resumeData.RequestData;
            answerHistory.InitializeForResume(resumeData.FutureAnswers);

            ResumeState.IsResuming = true;
            Screen screen = null;
            try
            {
                while (ResumeState.IsResuming)
                {
                    screen = await screenRenderer.RenderScreenByMovingForwardAsync(cancellation);

                    // Rendering stops resuming itself when the stored answers run out.
                    if (!ResumeState.IsResuming || IsTheBlockToResumeFrom(resumeData.LastRuntimeId))
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs on cancellation or error too, so the encountered answers are written back
                // and IsResuming always ends false.
                StopResuming();
            }

            // Reached only when replaying did not throw, including when the interview ended with
            // no screen.
            ResumeState.IsResumed = true;
            if (screen == null)
            {
                // The interview ended while replaying; the caller gets no screen to continue on.
                throw new InterviewResumeException(null);
            }
        }

        private bool IsTheBlockToResumeFrom(string lastRuntimeId)
        {
            var position = ExecutionContext.GetExtension<IPosition>();
            var answerHistory = ExecutionContext.GetExtension<IAnswerHistory>();
            var runtimeId = ExecutionContext.GetExtension<IExecutingBlockContainer>().GetRuntimeId(position.Current.Block);
            var answers = answerHistory.Current;

            // A screen whose stored answers are missing or no longer valid is where the replay stops.
            if (answers == null || runtimeId == lastRuntimeId)
            {
                return true;
            }

            // The stored answers are put in place as respondent answers first, so the validator
            // checks them.
            ExecutionContext.GetExtension<IRespondentAnswers>().Answers = answers.Answers;
            var valid = ExecutionContext.GetExtension<IInterviewDataConstraintValidator>().IsValid();
            if (!valid)
            {
                return true;
            }

            ExecutionContext.GetExtension<IInterviewQuestionData>().StoreAnswers(position.Current.ChangeHistory);
            _answersEncountered[runtimeId] = answers;
            return false;
        }

        public void StopResuming()
        {
            // Makes a second call, such as the one from the finally block, a no-op.
            if (!ResumeState.IsResuming)
            {
                return;
            }

            var answerHistory = ExecutionContext.GetExtension<IAnswerHistory>();
            // Taken before the replayed answers are written back. It is then written last under
            // the context's LastRuntimeId.
            var current = answerHistory.Current;
            foreach (var answer in _answersEncountered)
            {
                answerHistory.UpdateCurrent(answer.Value, answer.Key);
            }
            if (current != null)
            {
                answerHistory.UpdateCurrent(current, ExecutionContext.LastRuntimeId);
            }
            _answersEncountered.Clear();
            ResumeState.IsResuming = false;
        }
    }
}
