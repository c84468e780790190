/*
 * Declares two builders that each turn the interview question data into a sequence of byte-array
 * records.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IOldDataFactory
    {
        IEnumerable<byte[]> CreateURecords(IInterviewQuestionData data);
        IEnumerable<byte[]> CreateORecords(IInterviewQuestionData data);
    }
}
