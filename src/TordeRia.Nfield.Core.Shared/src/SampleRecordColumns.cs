namespace TordeRia.Nfield
{
    /// <summary>
    /// The list of column names in the sample record that the Nfield system uses 
    /// for various information about the interview.
    /// </summary>
    public static class SampleRecordColumns
    {
        public const string Language = "TTLanguage";
        public const string AvailabilityCode = "TTAvailabilityCode";
        public const string ClosedAnswerData = "TTClosedAnswerData";
        public const string InterviewNumber = "TTInterviewNumber";
        public const string OpenAnswerData = "TTOpenAnswerData";
        public const string InterviewId = "TTID";
        public const string RespondentKey = "TTRespondentKey";
        public const string StatusCode = "TTStatusCode";
        public const string InterviewQuality = "TTInterviewQuality";
        public const string DataUploadTime = "TTDataUploadTime";
        public const string ETag = "TTETag";
        public const string EmailUnsubscribed = "TTEmailUnsubscribed";
        public const string ClosedAnswerDataInBlob = "TTClosedAnswerDataInBlob";
        public const string OpenAnswerDataInBlob = "TTOpenAnswerDataInBlob";                 
    }
}
