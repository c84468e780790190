namespace Nfield.Capi.Client.Core.ClientData
{
    using System;

    /// <summary>
    /// Data type constants used by the event data system.
    /// </summary>
    /// <remarks>If items are added here, ensure that items are added below ClientParaData column types or 
    /// Constraint faults will happen when trying to insert into the table.</remarks>
    [Serializable]
    public static class ParaDataType
    {
        /// <summary>
        /// Serialized array of GpsCoordinates
        /// </summary>
        public const string LocationInfo = "LocationInfo";

        /// <summary>
        /// The interviewer id
        /// </summary>
        public const string InterviewerId = "InterviewerId";

        /// <summary>
        /// Serialized array of QuotaVariable objects used for setting closed quotas
        /// </summary>
        public const string QuotaVariables = "QuotaVariables";
        
        /// <summary>
        /// Serialized list of QuotaVariable objects
        /// </summary>
        public const string QuotaLevels = "Quota";

        /// <summary>
        /// The reason the interview was ended
        /// </summary>
        public const string EndReason = "EndReason";

        /// <summary>
        /// The test interview flag
        /// </summary>
        public const string TestInterview = "TestInterview";

        /// <summary>
        /// The sampling point id
        /// </summary>
        public const string SamplingPointId = "SamplingPointId";
    }
}
