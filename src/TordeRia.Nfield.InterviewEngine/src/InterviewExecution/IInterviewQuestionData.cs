/*
 * The collection of IQuestionData for an interview, with add, remove and find by id, storage of
 * answers and header values, and the highest record position.
 */
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewQuestionData
    {
        /// <summary>
        /// Add takes an IChangeHistory while Remove does not, so only additions can be recorded
        /// there.
        /// </summary>
        void Add(IQuestionData dataItem, IChangeHistory changeHistory);
        void Remove(IQuestionData dataItem);
        IQuestionData Find(string id);
        void StoreAnswers(IChangeHistory changeHistory);
        void StoreInterviewStartTime();
        void StoreInterviewDurationAndScreenCount();
        int MaxPosition { get; }
        IEnumerable<IQuestionData> Data { get; }
        void InitializeHeader();
    }
}
