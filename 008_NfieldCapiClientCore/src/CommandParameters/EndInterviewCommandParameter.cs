using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// EndInterviewCommandParameter
    /// </summary>
    public class EndInterviewCommandParameter : CommandParameterBase
    {
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public string InterviewId { get; set; }
        public bool HasWorkPackage { get; set; }
        public int EndReason { get; set; }
        public bool IsTestInterview { get; set; }
        public bool IsSuspended { get; set; }

        /// <summary>
        /// Return a string indicating current state of the of the instance of EndInterviewCommandParameter.
        /// </summary>
        /// <returns>A string indicating current state of the of the instance of EndInterviewCommandParameter.</returns>
        public override string ToString()
        {
            return "Survey id: {0}, Sampling point id: {1}, Address id: {2}, Interview id: {3}, workpackage: {4}, EndReason: {5}, Is test: {6}, is suspended: {7}".FormatInvariant(
                this.SurveyId, this.SamplingPointId, this.AddressId, this.InterviewId, this.HasWorkPackage, this.EndReason, this.IsTestInterview, this.IsSuspended);
        }
    }
}
