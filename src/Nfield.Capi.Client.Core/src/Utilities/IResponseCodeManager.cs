namespace Nfield.Capi.Client.Core.Utilities
{
    /// <summary>
    /// Answers questions about a response code, looking at the survey's codes first and the
    /// domain's codes after.
    /// </summary>
    public interface IResponseCodeManager
    {
        bool ResponseCodeAllowsAppointment(string surveyId, int responseCode);

        bool IsResponseCodeDefinite(string surveyId, int responseCode);
    }
}
