/*
 * Declares a history of interview answers. It is seeded from initial answers for a resume, keeps a
 * current answer updated by question id, collects and looks up answers by question id, and saves
 * future answers into resume data.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IAnswerHistory
    {
        void InitializeForResume(IEnumerable<KeyValuePair<String, InterviewData>> initialAnswers);

        InterviewData Current { get; }

        void UpdateCurrent(InterviewData answer, string questionId);

        void CollectAnswer(string questionId);

        void SaveFutureAnswers(IResumeData resumeData);

        InterviewData GetAnswer(string questionId);
    }
}
