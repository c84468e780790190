/*
 * Starts location capture for a survey asynchronously, then stops it or reads the last location,
 * each returned as a JObject.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Nfield.Capi.Client.Core.Localization
{
    public interface ISurveyLocationCapture
    {
        Task StartLocationCaptureAsync(string surveyId, bool autoStop);
        JObject StopLocationCapture(string surveyId);

        JObject GetLastLocation(string surveyId);
    }
}
