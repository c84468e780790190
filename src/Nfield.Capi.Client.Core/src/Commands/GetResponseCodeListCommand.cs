/*
 * Builds the list of response codes available for a survey by merging the survey's own codes with
 * the domain-wide codes. A domain code whose number the survey already defines is dropped, so the
 * survey's version wins. Survey codes below 200 get fixed, non-selectable flags, while codes from
 * 200 up and all domain codes carry their repository flags. The merged view models are sorted by
 * code and returned, and any exception is logged and becomes an Error status.
 */
using System;
using System.Collections.Generic;
using TordeRia;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Serilog;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using System.Linq;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetResponseCodeList")]
    public class GetResponseCodeListCommand : CommandBase<GetResponseCodeListCommandParameter>
    {
        private readonly ILogger _logger;

        private readonly ISurveyResponseCodesRepository _surveyResponseCodesRepository;
        private readonly IResponseCodesRepository _domainResponseCodesRepository;

#pragma warning disable
        /// <summary>
        /// Each read returns a new instance, so a caller can set Code and Description on it without
        /// affecting other view models. IsDefinite and AllowAppointment are left null and
        /// IsSelectable is false.
        /// </summary>
        private static SurveyResponseCodeViewModel GetStartingViewModelForSystemResponseCode
        {
            get    
            {
                return new SurveyResponseCodeViewModel
                {
                    IsDefinite = null,
                    IsSelectable = false,
                    AllowAppointment = null
                };
            }
        }
        #pragma warning restore

        public GetResponseCodeListCommand(ILogger logger,
                                          ISurveyResponseCodesRepository surveyResponseCodesRepository,
                                          IResponseCodesRepository domainResponseCodesRepository)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(surveyResponseCodesRepository, nameof(surveyResponseCodesRepository));
            Ensure.ArgumentNotNull(domainResponseCodesRepository, nameof(domainResponseCodesRepository));

            _surveyResponseCodesRepository = surveyResponseCodesRepository;
            _domainResponseCodesRepository = domainResponseCodesRepository;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(GetResponseCodeListCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));

            var surveyId = parameter.SurveyId;

            try
            {
                // This is materialized once because it is enumerated twice below: once for the
                // view models and once for the survey code numbers.
                var surveyResponseCodes = _surveyResponseCodesRepository.GetResponseCodesForSurvey(surveyId).ToList();

                var surveyResponseCodeViewModels =
                    surveyResponseCodes.Select(CreateSurveyViewModel);

                // This projection is deferred, so each Contains in the filter below walks the
                // survey list again, costing one scan of the survey codes per domain code.
                var surveyCodes = surveyResponseCodes.Select(s => s.ResponseCode);

                // For example, survey codes 10 and 300 with domain codes 300 and 400 keep only
                // domain code 400, so code 300 appears once, taken from the survey.
                var domainResponseCodeViewModels = _domainResponseCodesRepository.FetchResponseCodesForDomain()
                    .Where(c => !surveyCodes.Contains(c.Code))
                    .Select(CreateViewModelFromDomainResponseCodes);

                // The whole chain is deferred. Count() below runs it once, and each later
                // enumeration of the result runs it again, building the view models anew.
                var allResponseCodeViewModels = surveyResponseCodeViewModels
                    .Union(domainResponseCodeViewModels)
                    .OrderBy(c => c.Code);             

                _logger
                    .WithCustomProperty("ResponseCodeCount", allResponseCodeViewModels.Count())
                    .Debug("Response code view models created");

                onComplete(new CommandResult<IEnumerable<SurveyResponseCodeViewModel>>(allResponseCodeViewModels));
            }
            catch (Exception e)
            {
                _logger.Error(e, nameof(GetResponseCodeListCommand) + " exception");
                onComplete(new CommandResult(new CommandStatus(CommandStatusCode.Error, e.Message)));
            }
        }
        private static SurveyResponseCodeViewModel CreateSurveyViewModel(SurveyResponseCodeModel surveyResponseCode)
        {
            SurveyResponseCodeViewModel surveyResponseCodeViewModel;

            // Codes of 200 or more copy the survey's flags, while lower codes get the fixed system
            // defaults. For example, code 150 becomes unselectable whatever the survey stores,
            // while code 200 keeps its stored IsSelectable.
            if (surveyResponseCode.ResponseCode >= 200)
            {
                surveyResponseCodeViewModel = new SurveyResponseCodeViewModel
                {
                    IsDefinite = surveyResponseCode.IsDefinite,
                    IsSelectable = surveyResponseCode.IsSelectable,
                    AllowAppointment = surveyResponseCode.AllowAppointment,
                };
            }
            else
            {
                surveyResponseCodeViewModel = GetStartingViewModelForSystemResponseCode;
            }

            surveyResponseCodeViewModel.Code = surveyResponseCode.ResponseCode;
            surveyResponseCodeViewModel.Description = surveyResponseCode.Description;
            // This marks the entry as coming from the survey; domain entries set the flag to true.
            surveyResponseCodeViewModel.IsDomainResponseCode = false;

            return surveyResponseCodeViewModel;
        }

        private static SurveyResponseCodeViewModel CreateViewModelFromDomainResponseCodes(ResponseCodeModel domainResponseCode)
        {
            return new SurveyResponseCodeViewModel
            {
                IsDefinite = domainResponseCode.IsDefinite,
                IsSelectable = domainResponseCode.IsSelectable,
                AllowAppointment = domainResponseCode.AllowAppointment,
                Code = domainResponseCode.Code,
                Description = domainResponseCode.Description,
                IsDomainResponseCode = true
            };
        }
    }
}
