/*
 * Carries one screen's answers, identified by interview, request and screen ids along with the
 * history order.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class InterviewData 
    {
        public string InterviewId { get; set; }
        public string RequestId { get; set; }
        public string ScreenId { get; set; }
        public int HistoryOrder { get; set; }
        public IEnumerable<Answer> Answers { get; set; }
    }
}
