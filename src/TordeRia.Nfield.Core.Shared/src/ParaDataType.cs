/*
 * String keys that name the kinds of paradata recorded for an interview. They are constants so
 * writers and readers use the same spelling.
 */
namespace TordeRia.Nfield
{
    [System.Serializable]
    public static class ParaDataType
    {
        public const string LocationInfo = "LocationInfo";
        public const string LastLocationInfo = "LastLocationInfo";
        public const string InterviewerId = "InterviewerId";
        public const string QuotaVariables = "QuotaVariables";
        /// <summary>
        /// The member name differs from its value: QuotaLevels is "Quota". Match stored keys
        /// against the constant's value, not against the member name.
        /// </summary>
        public const string QuotaLevels = "Quota";
        public const string EndReason = "EndReason";
        public const string InterviewEndTime = "InterviewEndTime";
        public const string TestInterview = "TestInterview";
        public const string SamplingPointId = "SamplingPointId";
        public const string AddressId = "AddressId";
        public const string Address = "Address";
        public const string ClientInformation = "ClientInformation";
        public const string SurveyETag = "SurveyETag";
        public const string SurveyVersion = "SurveyVersion";
        public const string LocaleId = "LocaleId";
        public const string TimeZone = "TimeZone";
        public const string DeviceId = "DeviceId";
        public const string InterviewQuality = "InterviewQuality";
        /// <summary>
        /// The paradata key is "RespondentKey", while SampleRecordColumns uses "TTRespondentKey"
        /// for the matching sample column.
        /// </summary>
        public const string RespondentKey = "RespondentKey";
        public const string Result = "Result";
    }
}
