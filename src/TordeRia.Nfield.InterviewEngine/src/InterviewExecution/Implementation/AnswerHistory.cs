/*
 * Keeps the InterviewData collected for each question id, plus the answer currently being worked
 * on, inside a serializable state object reached through State. Resume seeds the dictionary.
 * UpdateCurrent and CollectAnswer move data between Current and the dictionary. SaveFutureAnswers
 * passes the dictionary to the resume data.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;
    using InterviewExecution.Implementation;
    using Helpers;
    using DependencyInjection;
    using ProtoBuf;

    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal class AnswerHistory : ExecutionContextExtensionBase<IAnswerHistory, AnswerHistoryState>, IAnswerHistory
    {
        public void InitializeForResume(IEnumerable<KeyValuePair<string, InterviewData>> initialAnswers)
        {
            // With the default Dictionary, a question id already present makes Add throw.
            Ensure.ArgumentNotNull(initialAnswers, nameof(initialAnswers));

            foreach (var item in initialAnswers)
            {
                State.FutureAnswers.Add(item);
            }
        }

        public InterviewData Current
        {
            get { return State.Current; }
            private set { State.Current = value; }
        }

        /// <summary>
        /// Sets Current, then stores it under questionId, replacing any earlier entry; a null or
        /// empty questionId changes only Current.
        /// </summary>
        public void UpdateCurrent(InterviewData answer, string questionId)
        {
            Current = answer;
            if (!string.IsNullOrEmpty(questionId))
            {
                State.FutureAnswers[questionId] = Current;
            }
        }

        public void CollectAnswer(string questionId)
        {
            Current = GetAnswer(questionId);
        }

        /// <summary>
        /// Returns null when the question id has no entry, so CollectAnswer then sets Current to
        /// null.
        /// </summary>
        public InterviewData GetAnswer(string questionId)
        {
            InterviewData answer;
            State.FutureAnswers.TryGetValue(questionId, out answer);
            return answer;
        }

        public void SaveFutureAnswers(IResumeData resumeData)
        {
            resumeData.FutureAnswers = State.FutureAnswers;
        }
    }

    [ProtoContract(AsReferenceDefault = true)]
    internal class AnswerHistoryState : IState
    {
        public AnswerHistoryState()
        {
            FutureAnswers = new Dictionary<string, InterviewData>();
        }

        [ProtoMember(1)]
        internal InterviewData Current { get; set; }

        [ProtoMember(2)]
        internal IDictionary<string, InterviewData> FutureAnswers { get; set; }
    }
}
