/*
 * Interview status: its code and reason, a relocation URL, a finished flag, a numeric end reason
 * and a test-interview flag.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class InterviewStatus
    {
        public InterviewStatusCode StatusCode { get; set; }
        public string StatusReason { get; set; }
        public string RelocationUrl { get; set; }
        public bool InterviewFinished { get; set; }
        public int EndReason { get; set; }
        public bool IsTestInterview { get; set; }
    }
}
