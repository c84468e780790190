/*
 * Records the device location for an interview as "LocationInfo" para data, then signs that
 * interview's result. Execute builds a JSON object from the location context and stores it under
 * the survey and interview ids. Coordinates are added only when geolocation is enabled and the
 * reading passes the checks. The enabled flag and a fixed LocationValidationState of "Interview"
 * are always written.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System;
    using System.Globalization;

    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.Business.Models;
    using Nfield.Capi.Client.Core.Commands;
    using Nfield.Capi.Client.Core.Commands.Cmdlets;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Utilities;

    [Binding(typeof(ISaveInterviewLocationContextFunction), Behavior = BindingBehavior.MultiInstance)]
    public class SaveInterviewLocationContextFunction : ISaveInterviewLocationContextFunction
    {
        #region Fields

        private readonly ISurveyParaDataRepository _surveyParaDataRepository;

        private readonly ICmdletInvoker _cmdletInvoker;

        #endregion

        #region Constructors and Destructors

        public SaveInterviewLocationContextFunction(
            ISurveyParaDataRepository surveyParaDataRepository,
            ICmdletInvoker cmdletInvoker)
        {
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            this._surveyParaDataRepository = surveyParaDataRepository;
            this._cmdletInvoker = cmdletInvoker;
        }

        #endregion

        #region Public Methods and Operators

        public bool Execute(InterviewLocationContext interviewLocationContext)
        {
            Ensure.ArgumentNotNull(interviewLocationContext, "interviewLocationContext");

            var jObject = GetParaDataLocation(interviewLocationContext);

            this._surveyParaDataRepository.StoreParaData(
                interviewLocationContext.SurveyId,
                interviewLocationContext.InterviewId,
                "LocationInfo",
                jObject);

            // The result is signed after the para data has been stored. The method has no false
            // path and returns true once both calls have returned.
            this._cmdletInvoker.SignInterviewResult(interviewLocationContext.SurveyId, interviewLocationContext.InterviewId);

            return true;
        }

        private static JObject GetParaDataLocation(InterviewLocationContext interviewLocationContext)
        {
            var jObject = new JObject();

            if (interviewLocationContext.IsGeolocationEnabled)
            {
                // A latitude or longitude of exactly zero, or a negative accuracy, leaves the
                // coordinates out. For example, latitude 52.1 with longitude 0 stores only the two
                // fixed fields.
                if (interviewLocationContext.Latitude != 0 && interviewLocationContext.Longitude != 0 && interviewLocationContext.CurrentAccuracy >= 0)
                {
                    // Coordinates are stored as strings with five decimals, so 52.370216 becomes
                    // "52.37022". No culture is given, so the decimal separator follows the
                    // current culture.
                    jObject["latitude"] = string.Format("{0:0.00000}", interviewLocationContext.Latitude);
                    jObject["longitude"] = string.Format("{0:0.00000}", interviewLocationContext.Longitude);
                    // Accuracy is stored as a whole number using the invariant culture.
                    // Convert.ToInt32 rounds halves to even, so 12.5 becomes 12 and 13.5 becomes
                    // 14.
                    jObject["accuracy"] = Convert.ToInt32(interviewLocationContext.CurrentAccuracy, CultureInfo.InvariantCulture);
                }
            }

            // These two fields are written even when geolocation is disabled, so the stored object
            // is never empty.
            jObject["IsGeolocationEnabled"] = interviewLocationContext.IsGeolocationEnabled;
            jObject["LocationValidationState"] = "Interview";
            return jObject;
        }

        #endregion
    }
}
