/*
 * Declares the contract for an interviewing service: building a survey from a script, creating
 * interviews, starting them, handling the start, ok, back, clear, pause and stop actions with
 * submitted InterviewData, and fetching screen styles and error messages. Every method except
 * CreateSurvey takes a requestId.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Interviewing.Contracts.Data;

namespace TordeRia.Nfield.Interviewing.Contracts {
    public interface IInterviewService {
        InterviewStatus CreateSurvey(string script);
    
        /// <summary>
        /// The four creation methods differ only in inputs: a survey id with a respondent key or
        /// interviewer id, or a start id with a respondent key or language.
        /// </summary>
        string CreateInterview(string surveyId, string respondentKey, string requestId);

        string CreateInterviewForInterviewer(string surveyId, string interviewerId, string requestId);

        string CreateInterviewFromId(string startId, string respondentKey, string requestId);

        string CreateInterviewFromIdAndLanguage(string startId, string language, string requestId);

        InterviewResult StartInterview(string interviewId, string requestId);
        
        /// <summary>
        /// All six Handle methods share one signature and return an InterviewResult.
        /// </summary>
        InterviewResult HandleStart(string interviewId, InterviewData interviewData, string requestId);
        
        InterviewResult HandleOk(string interviewId, InterviewData interviewData, string requestId);
        
        InterviewResult HandleBack(string interviewId, InterviewData interviewData, string requestId);
        
        InterviewResult HandleClear(string interviewId, InterviewData interviewData, string requestId);
        
        InterviewResult HandlePause(string interviewId, InterviewData interviewData, string requestId);
        
        InterviewResult HandleStop(string interviewId, InterviewData interviewData, string requestId);

        IEnumerable<Style> GetScreenStyles(string interviewId, string screenId, string requestId);

        IEnumerable<ErrorMessage> GetErrorMessages(string interviewId, string requestId);
    }
}
