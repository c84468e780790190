/*
 * Mutable parameters for ending an interview: which interview and address, a numeric end reason,
 * whether it was suspended, and two permission flags.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public class EndInterviewParameter
    {
        public int EndReason { get; set; } 
        public bool IsSuspended { get; set; }
        public string InterviewId { get; set; }
        public string SurveyId { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public bool AllowCreateAppointment { get; set; }
        public bool AllowLocationValidation { get; set; }
    }
}
