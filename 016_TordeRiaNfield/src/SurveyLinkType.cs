/*
 * Enumerates four survey link kinds, with Unknown as the zero default.
 */
namespace TordeRia.Nfield
{
    public enum SurveyLinkType
    {
        Unknown = 0,
        LiveId = 1,
        InternalTestId = 2,
        ExternalTestId = 3
    }
}
