/*
 * Builds sequences of byte-array records from interview question data.
 */
using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IOldDataFactory
    {
        IEnumerable<Byte[]> CreateURecords(IInterviewQuestionData data);
        IEnumerable<Byte[]> CreateORecords(IInterviewQuestionData data);
    }
}
