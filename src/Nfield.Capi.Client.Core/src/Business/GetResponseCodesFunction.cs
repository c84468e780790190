/*
 * Merges the current survey's own response codes with the domain-wide list. Survey codes win: a
 * domain code is kept only when no survey entry has the same code. The kept domain codes are
 * converted to the survey model, then combined with the survey codes and sorted by code.
 */
namespace Nfield.Capi.Client.Core.Business
{
    using System.Collections.Generic;
    using System.Linq;
    using Repositories;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using ClientData;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    [Binding(typeof(IGetResponseCodesFunction), Behavior = BindingBehavior.Transient)]
    public class GetResponseCodesFunction : IGetResponseCodesFunction
    {

        /// <summary>
        /// Selects the response codes for a survey. It uses the survey response code model that
        /// can override description / selectable
        /// Response codes for the domain that are not overriden by survey response codes are also
        /// returned from the domain repository
        /// </summary>
        private readonly ISurveyResponseCodesRepository _surveysResponseCodesRepository;
        private readonly IResponseCodesRepository _domainResponseCodesRepository;
        private readonly ICurrentUser _currentUser;

        public GetResponseCodesFunction(
            ISurveyResponseCodesRepository surveyResponseCodesRepository,
            IResponseCodesRepository domainResponseCodesRepository,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(surveyResponseCodesRepository, "surveyResponseCodesRepository");
            Ensure.ArgumentNotNull(domainResponseCodesRepository, "domainResponseCodesRepository");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            _surveysResponseCodesRepository = surveyResponseCodesRepository;
            _domainResponseCodesRepository = domainResponseCodesRepository;
            _currentUser = currentUser;
        }
        /// <summary>
        /// Only the two repository calls run here; the filtering, union and ordering are deferred
        /// until the caller enumerates the result, and they run again on every enumeration.
        /// </summary>
        public IEnumerable<SurveyResponseCodeModel> Execute()
        {
            var surveyResponseCodes = _surveysResponseCodesRepository.GetResponseCodesForSurvey(_currentUser.SurveyId);
            // This projection is deferred too, so each Contains check below walks the survey codes
            // again; n domain codes against m survey codes means up to n×m comparisons.
            var surveyCodes = surveyResponseCodes.Select(s => s.ResponseCode);
            var domainsCodesFiltered = _domainResponseCodesRepository.FetchResponseCodesForDomain()
                .Where(c => !surveyCodes.Contains(c.Code));

            // With survey codes {10, 20} and domain codes {10, 11, 20, 30}, the filtered domain
            // codes are {11, 30} and the result is 10, 11, 20, 30, where 10 and 20 carry the
            // survey's values. Union also removes items that compare equal, and which items those
            // are depends on how SurveyResponseCodeModel defines equality.
            var result = surveyResponseCodes
                .Union(domainsCodesFiltered.Select(c => ResponseCodeToSurveyResponseCode(c)))
                .OrderBy(c => c.ResponseCode);
            return result;
        }

        /// <summary>
        /// Copies the five fields the two models share; any other property of the survey model
        /// stays at its default.
        /// </summary>
        private static SurveyResponseCodeModel ResponseCodeToSurveyResponseCode(ResponseCodeModel domainCode)
        {
            return new SurveyResponseCodeModel()
            {
                ResponseCode = domainCode.Code,
                Description = domainCode.Description,
                IsSelectable = domainCode.IsSelectable,
                IsDefinite = domainCode.IsDefinite,
                AllowAppointment = domainCode.AllowAppointment
            };
        }
    }
}
