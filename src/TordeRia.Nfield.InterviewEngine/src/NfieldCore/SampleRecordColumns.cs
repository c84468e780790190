/*
 * Column name constants for sample records; every value is TT followed by the member name, with
 * one exception, so lookups by these constants use fixed literals such as TTLanguage.
 */
namespace TordeRia.Nfield.InterviewEngine.NfieldCore
{
    static class SampleRecordColumns
    {
        public const string Language="TTLanguage";
        public const string AvailabilityCode="TTAvailabilityCode";
        public const string ClosedAnswerData="TTClosedAnswerData";
        public const string InterviewNumber="TTInterviewNumber";
        public const string OpenAnswerData="TTOpenAnswerData";
        /// <summary>
        /// Breaks the TT-plus-member-name pattern the other columns follow: the value is TTID, not
        /// TTInterviewId.
        /// </summary>
        public const string InterviewId="TTID";
        public const string RespondentKey="TTRespondentKey";
        public const string StatusCode="TTStatusCode";
        public const string InterviewQuality="TTInterviewQuality";
        public const string DataUploadTime = "TTDataUploadTime";
        public const string ETag = "TTETag";
        public const string EmailUnsubscribed = "TTEmailUnsubscribed";
        public const string ClosedAnswerDataInBlob = "TTClosedAnswerDataInBlob";
        public const string OpenAnswerDataInBlob = "TTOpenAnswerDataInBlob";
    }
}
