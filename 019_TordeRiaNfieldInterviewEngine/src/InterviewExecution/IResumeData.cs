/*
 * Declares the saved state used for resuming: future random numbers, future answers keyed by
 * string, the last runtime id and duration, with byte-array get and set of the data.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IResumeData
    {
        IEnumerable<int> FutureRandomNumbers { get; set; }
        IEnumerable<KeyValuePair<string, InterviewData>> FutureAnswers { get; set; }
        string LastRuntimeId { get; set; }
        int InterviewDuration { get; set; }
        byte[] GetData();
        void SetData(byte[] data);
    }
}
