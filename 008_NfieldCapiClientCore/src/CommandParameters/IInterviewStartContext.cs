/*
 * Carries the survey id, sampling point and address ids, quota levels as a string, and test and
 * work-package flags used when an interview starts.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    internal interface IInterviewStartContext
    {
        string SurveyId { get; set; }
        bool HasWorkPackage { get; set; }
        string QuotaLevels { get; set; }
        bool IsTest { get; set; }
        string SamplingPointId { get; set; }
        string AddressId { get; set; }
    }
}
