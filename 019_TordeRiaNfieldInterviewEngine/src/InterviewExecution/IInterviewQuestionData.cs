/*
 * Declares the collection of per-question data items for an interview. It supports adding,
 * removing and finding items by id, storing answers and header values, and exposing the items and
 * their highest position.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewQuestionData
    {
        void Add(IQuestionData dataItem, IChangeHistory changeHistory);
        void Remove(IQuestionData dataItem);
        IQuestionData Find(string id);
        void StoreAnswers(InterviewData interviewData, IChangeHistory changeHistory);
        void StoreInterviewStartTime();
        void StoreInterviewDurationAndScreenCount();
        int MaxPosition { get; }
        IEnumerable<IQuestionData> Data { get; }
        void InitializeHeader();
    }
}
