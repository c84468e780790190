/*
 * Public enum of survey link kinds; Unknown is the zero default.
 */
namespace TordeRia.Nfield.InterviewEngine.NfieldCore
{
    public enum SurveyLinkType
    {
        Unknown,
        LiveId,
        InternalTestId,
        ExternalTestId
    }
}
