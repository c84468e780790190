using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// Hands an offline interview's answers to the survey: the closed (U) and open (O) records,
    /// the resume data and the updated sample record; and keeps a temporary copy of the resume
    /// data after each page.
    /// </summary>
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class InterviewAnswerDataStorage : ExecutionContextExtensionBase<IInterviewAnswerDataStorage>, IInterviewAnswerDataStorage
    {
        private readonly IOldDataFactory _oldDataFactory;

        public InterviewAnswerDataStorage(IOldDataFactory oldDataFactory)
        {
            Ensure.ArgumentNotNull(oldDataFactory, "oldDataFactory");
            _oldDataFactory = oldDataFactory;
        }

        private IInterviewQuestionData InterviewQuestionData => ExecutionContext.GetExtension<IInterviewQuestionData>();

        private IInterviewSampleRecord InterviewSampleRecord => ExecutionContext.GetExtension<IInterviewSampleRecord>();

        public async Task StoreDataCapiAsync(IInterviewStateProvider interviewStateProvider, CancellationToken cancellationToken)
        {
            // Building the answer data first stores the duration and screen count before the
            // sample record is updated.
            var answerData = CreateAnswerData(interviewStateProvider.ResumeData);
            // The sample record is updated before its InterviewNumber and Record are read for the
            // store call.
            await InterviewSampleRecord.UpdateAsync(cancellationToken);

            await ExecutionContext.Survey.StoreDataCapiAsync(
                interviewStateProvider.InterviewId,
                InterviewSampleRecord.InterviewNumber,
                answerData,
                InterviewSampleRecord.Record,
                (int)ExecutionContext.InterviewEndReason,
                Enumerable.Empty<string>(),
                ExecutionContext.LastRuntimeId,
                cancellationToken);
        }

        public Task StoreTempCapiInterviewDataAsync(IInterviewStateProvider interviewStateProvider, CancellationToken cancellationToken)
        {
            return ExecutionContext.Survey.StoreTempCapiInterviewDataAsync(interviewStateProvider.ResumeData, cancellationToken);
        }

        public Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken)
        {
            return ExecutionContext.Survey.DeleteTempCapiInterviewDataAsync(cancellationToken);
        }

        public Task<IInterviewAnswerData> GetInterviewAnswerDataAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Assumes the current interview also implements IInterviewStateProvider; otherwise
            // this cast throws InvalidCastException.
            var provider = (IInterviewStateProvider)ExecutionContext.Interview;
            return Task.FromResult<IInterviewAnswerData>(CreateAnswerData(provider.ResumeData));
        }

        private InterviewAnswerData CreateAnswerData(IResumeData resumeData)
        {
            // Duration and screen count go into the question data first, so the records hold them.
            InterviewQuestionData.StoreInterviewDurationAndScreenCount();
            // The question data is captured for the lazy answers, which are enumerated only when
            // LazyAnswers is first read. They therefore reflect the data at that moment, unlike
            // the records, which are materialized here.
            var questionData = InterviewQuestionData;

            return new InterviewAnswerData
            {
                ClosedAnswerData = _oldDataFactory.CreateURecords(questionData).ToList(),
                OpenEndedAnswerData = _oldDataFactory.CreateORecords(questionData).ToList(),
                ResumeData = resumeData.Serialize(),
                LazyAnswers = new Lazy<IEnumerable<object>>(() => questionData.Data.Cast<object>().ToList())
            };
        }
    }
}
