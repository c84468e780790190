/*
 * Survey link kinds; zero is Unknown, so it is the default value.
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
