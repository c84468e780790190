/*
 * Read-only view of a response code. It gives the number, text, display order, recall time, an
 * optional availability code, flags for the lists that show it, and flags for the extra
 * specifications it asks for.
 */
using System.Collections.ObjectModel;

namespace TordeRia.Nfield
{
    public interface IResponseCode
    {
        /// <summary>
        /// Nullable, so a response code may carry no availability code at all.
        /// </summary>
        AvailabilityCode? AvailabilityCode { get; }

        bool CanBeResumed { get; }

        int Code { get; }

        string Description { get; }

        int DisplayOrder { get; }

        /// <summary>
        /// Values are looked up by survey name and returned as a read-only collection.
        /// </summary>
        ReadOnlyCollection<string> GetValues(string surveyName);

        bool HasExtraSpecificationAskNonresponse { get; }

        bool HasExtraSpecificationCount { get; }

        bool HasExtraSpecificationOpen { get; }

        /// <summary>
        /// This is the only member with a setter; every other member is read-only through the
        /// interface.
        /// </summary>
        bool HasExtraSpecificationWrite { get; set; }

        bool IsAppointment { get; }

        bool IsAvailable { get; }

        bool IsDefinitiveAppointment { get; }

        bool IsSuccessful { get; }

        int RecallTime { get; }

        bool ShowInAppointmentList { get; }

        bool ShowInInitialList { get; }

        bool ShowInInterruptedInterviewList { get; }

        Specification Specification { get; }
    }
}
