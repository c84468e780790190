/*
 * Serializable audit entry for one navigation step in an interview. The survey and interview ids
 * are fixed at construction; the question, its order, elapsed time, action and its date-time
 * string are filled in afterwards.
 */
using System;

namespace Nfield.Capi.Client.Core.ClientData
{
    [Serializable]
    public class SurveyAuditLog
    {
        public SurveyAuditLog(string surveyId, string interviewId)
        {
            this.SurveyId = surveyId;
            this.InterviewId = interviewId;
        }

        public string SurveyId { get; private set; }
        public string InterviewId { get; private set; }
        public string QuestionId { get; set; }
        public string QuestionType { get; set; }
        public int SequentialOrder { get; set; }
        public double ElapsedTime { get; set; }
        public string NavigationAction { get; set; }
        public string ActionDateTime { get; set; }
        public string QuestionVariable { get; set; }
    }
}
