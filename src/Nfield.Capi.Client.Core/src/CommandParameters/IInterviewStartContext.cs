/*
 * Mutable data needed to start an interview: survey, sampling point, address, quota levels and the
 * test and resume flags.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public interface IInterviewStartContext
    {
        string SurveyId { get; set; }
        bool HasWorkPackage { get; set; }
        string QuotaLevels { get; set; }
        bool IsTest { get; set; }
        string SamplingPointId { get; set; }
        string AddressId { get; set; }
        bool IsInterviewingResuming { get; set; }
    }
}
