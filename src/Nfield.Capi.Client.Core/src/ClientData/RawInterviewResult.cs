/*
 * Serializable entry pairing an interviewer id and a log time with interview data kept as a
 * string.
 */
using System;
namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class RawInterviewResult
    {
        public string InterviewerId { get; set; }
        public DateTime LogTime { get; set; }
        public string Data { get; set; }
    }
}
