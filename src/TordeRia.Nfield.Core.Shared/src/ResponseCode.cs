using System.Collections.ObjectModel;
using System.Globalization;

namespace TordeRia.Nfield
{
    /// <summary>
    /// A response code as DefaultValues lists them: the flags are set, the Is... answers follow
    /// from the Specification.
    /// </summary>
    public class ResponseCode : IResponseCode
    {
        public AvailabilityCode? AvailabilityCode { get; set; }

        public bool CanBeResumed { get; set; }

        public int Code { get; set; }

        public string Description { get; set; }

        public int DisplayOrder { get; set; }

        public bool HasExtraSpecificationAskNonresponse { get; set; }

        public bool HasExtraSpecificationCount { get; set; }

        public bool HasExtraSpecificationOpen { get; set; }

        public bool HasExtraSpecificationWrite { get; set; }

        public bool IsDefinitiveAppointment { get; set; }

        public int RecallTime { get; set; }

        public bool ShowInAppointmentList { get; set; }

        public bool ShowInInitialList { get; set; }

        public bool ShowInInterruptedInterviewList { get; set; }

        public Specification Specification { get; set; }

        public bool IsAppointment
        {
            get { return Specification == Specification.Appointment; }
        }

        public bool IsAvailable
        {
            get { return Specification == Specification.Available; }
        }

        public bool IsSuccessful
        {
            get { return Specification == Specification.Successful; }
        }

        /// <summary>
        /// The values a survey records for this code: the code's number as text.
        /// </summary>
        public ReadOnlyCollection<string> GetValues(string surveyName)
        {
            return new ReadOnlyCollection<string>(new[] { Code.ToString(CultureInfo.InvariantCulture) });
        }
    }
}
