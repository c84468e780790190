/*
 * Answers two yes/no questions about an interview response code. It looks the code up first among
 * the codes defined for the survey, then among the domain-wide codes. An entry at survey level
 * decides the answer even when its flag is unset, and an unknown code or an unset domain flag
 * gives false.
 */
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Utilities
{
    [Binding(typeof(IResponseCodeManager))]
    public class ResponseCodeManager : IResponseCodeManager
    {
        public ResponseCodeManager(
            ISurveyResponseCodesRepository surveyResponseCodesRepository,
            IResponseCodesRepository domainResponseCodesRepository)
        {
            Ensure.ArgumentNotNull(surveyResponseCodesRepository, nameof(surveyResponseCodesRepository));
            Ensure.ArgumentNotNull(domainResponseCodesRepository, nameof(domainResponseCodesRepository));

            _surveyResponseCodesRepository = surveyResponseCodesRepository;
            _domainResponseCodesRepository = domainResponseCodesRepository;
        }

        /// <summary>
        /// Example: survey S defines code 12 with AllowAppointment unset, and the domain defines 12
        /// with AllowAppointment true. The result is false, because the domain is consulted only
        /// when S has no entry for 12.
        /// </summary>
        public bool ResponseCodeAllowsAppointment(string surveyId, int responseCode)
        {
            var surveyCode = _surveyResponseCodesRepository.GetSingleResponseCodeForSurvey(surveyId, responseCode);

            if(surveyCode != null)
            {
                if (surveyCode.AllowAppointment != null)
                    return (bool)surveyCode.AllowAppointment;

                return false;
            }

            var code = _domainResponseCodesRepository.GetSingleResponseCode(responseCode);
            

            if(code != null)
            {
                if (code.AllowAppointment != null)
                    return (bool)code.AllowAppointment;
            }

            return false;
        }

        /// <summary>
        /// Same precedence as ResponseCodeAllowsAppointment, reading IsDefinite instead.
        /// </summary>
        public bool IsResponseCodeDefinite(string surveyId, int responseCode)
        {
            var surveyCode = _surveyResponseCodesRepository.GetSingleResponseCodeForSurvey(surveyId, responseCode);

            if (surveyCode != null)
            {
                if (surveyCode.IsDefinite != null)
                    return (bool)surveyCode.IsDefinite;
                return false;
            }

            var code = _domainResponseCodesRepository.GetSingleResponseCode(responseCode);

            if (code != null)
            {
                if (code.IsDefinite != null)
                    return (bool)code.IsDefinite;
            }

            return false;
        }

        private readonly ISurveyResponseCodesRepository _surveyResponseCodesRepository;
        private readonly IResponseCodesRepository _domainResponseCodesRepository;
    }
}
