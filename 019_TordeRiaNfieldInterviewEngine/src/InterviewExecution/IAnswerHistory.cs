/*
 * Tracks interview answers: it is seeded from answers keyed by id on resume, exposes the current
 * data, updates it for a question, collects answers by question id and saves future answers into
 * resume data.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IAnswerHistory
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute( "Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures" )]
        void InitializeForResume(IEnumerable<KeyValuePair<string,InterviewData>> initialAnswers );
        InterviewData Current { get; }
        void UpdateCurrent(InterviewData answer, string questionId);
        void CollectAnswer(string questionId);
        void SaveFutureAnswers(IResumeData resumeData);
    }
}
