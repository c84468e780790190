/*
 * Keeps the answer recorded for each question id and exposes the one for the question being shown
 * as Current. Answers enter on resume or through UpdateCurrent, are read back by CollectAnswer,
 * and the whole map is handed to resume data for saving. It is attached to an execution context as
 * an extension and needs that context whenever it collects a stored answer.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using DependencyInjection;

    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal class AnswerHistory : IAnswerHistory
    {
        internal readonly IDictionary<string, InterviewData> FutureAnswers = new Dictionary<string, InterviewData>();
        internal IExecutionContext ExecutionContext;

        public void InitializeForResume(IEnumerable<KeyValuePair<string, InterviewData>> initialAnswers)
        {
            Ensure.ArgumentNotNull(initialAnswers, "initialAnswers");

            foreach (var initialAnswer in initialAnswers)
            {
                // Dictionary.Add throws on a question id already present, so resume data must not
                // repeat ids.
                FutureAnswers.Add(initialAnswer);
            }
        }

        public InterviewData Current { get; private set; }

        public void UpdateCurrent(InterviewData answer, string questionId)
        {
            Current = answer;
            if (!string.IsNullOrEmpty(questionId))
            {
                // Indexer assignment replaces any earlier answer, so a revisited question keeps
                // only its latest one.
                FutureAnswers[questionId] = Current;
            }
        }

        public void CollectAnswer(string questionId)
        {
            InterviewData answer;
            if (FutureAnswers.TryGetValue(questionId, out answer))
            {
                Current = answer;
                // Cleanup for question on resume to avoid redundant change tracking
                IInterviewResumer interviewResumer = this.ExecutionContext.GetExtension<IInterviewResumer>();
                // Reads the context without a null check, so Attach must have run before a stored
                // answer is collected.
                if(interviewResumer!= null && interviewResumer.IsResuming)
                { 
                    FutureAnswers.Remove(questionId);
                }
            }
            else
            {
                Current = null;
            }
        }

        public void SaveFutureAnswers(IResumeData resumeData)
        {
            resumeData.FutureAnswers = FutureAnswers;
        }

        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            this.ExecutionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            this.ExecutionContext = null;
        }
    }
}
