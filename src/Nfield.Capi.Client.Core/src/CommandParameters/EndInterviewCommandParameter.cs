namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for the EndInterview command.
    /// </summary>
    public class EndInterviewCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Survey Id
        /// </summary>
        public string SurveyId { get; set; }

        /// <summary>
        /// Sampling Point Id
        /// </summary>
        public string SamplingPointId { get; set; }

        /// <summary>
        /// Address Id
        /// </summary>

        public string AddressId { get; set; }
        /// <summary>
        /// Interview id
        /// </summary>
        public string InterviewId { get; set; }

        /// <summary>
        /// Determines if the interview has work package or not
        /// </summary>
        public bool HasWorkPackage { get; set; }

        /// <summary>
        /// The interview end reason
        /// </summary>
        public int EndReason { get; set; }

        /// <summary>
        /// Determines if the interview is test or not
        /// </summary>
        public bool IsTestInterview { get; set; }

        /// <summary>
        /// Determines if the interview is Suspended or not
        /// </summary>
        public bool IsSuspended { get; set; }

        /// <summary>
        /// Lists every field, including the flags, so a logged end call can be traced in full.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId + ", Address id: " + AddressId + ", " +
                   string.Format("Interview id: {0}, HasWorkPackage: {1}, EndReason: {2}, ", InterviewId, HasWorkPackage, EndReason) +
                   string.Format("IsTest: {0}, IsSuspended: {1}", IsTestInterview, IsSuspended);
        }
    }
}
