/*
 * Builds the list of response codes offered for a survey as view models and returns them through
 * the command callback. Codes defined on the survey itself take precedence, and the domain-wide
 * codes are used only when the survey has none. Both sources go through an overload of
 * CreateViewModel that splits codes at 200: lower codes get the non-selectable starting model, and
 * higher ones take their flags from the source record or from fixed defaults. IsDomainResponseCode
 * records which source was used. Any exception is logged and turned into a ServerError result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Logging;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetResponseCodeList")]
    public class GetResponseCodeListCommand : CommandBase<GetResponseCodeListCommandParameter>
    {
        readonly ILogger _logger;
        private readonly ISurveyResponseCodesRepository _surveyResponseCodesRepository;
        private readonly IResponseCodesRepository _domainResponseCodesRepository;

        public GetResponseCodeListCommand(
            ILogger logger,
            ISurveyResponseCodesRepository surveyResponseCodesRepository,
            IResponseCodesRepository domainResponseCodesRepository)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(surveyResponseCodesRepository, "surveyResponseCodesRepository");
            Ensure.ArgumentNotNull(domainResponseCodesRepository, "domainResponseCodesRepository");

            _surveyResponseCodesRepository = surveyResponseCodesRepository;
            _domainResponseCodesRepository = domainResponseCodesRepository;
            _logger = logger.ForContext(GetType());
        }

        protected override void Execute(GetResponseCodeListCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            var surveyId = parameter.SurveyId;

            try
            {
                IEnumerable<SurveyResponseCodeViewModel> responseCodeViewModels;
                // ToList materializes the result, so the Any check and the Select below enumerate
                // the repository result once rather than twice.
                var surveyResponseCodes = _surveyResponseCodesRepository.GetResponseCodesForSurvey(surveyId).ToList();
                if (surveyResponseCodes.Any())
                {
                    responseCodeViewModels =
                        surveyResponseCodes.Select(CreateViewModel).ToList();
                }
                else
                {
                    // This fallback is reached only when the survey has no codes of its own, so
                    // the two sources are never mixed in one result.
                    responseCodeViewModels =
                        _domainResponseCodesRepository.FetchResponseCodesForDomain()
                                                     .ToList()
                                                     .Select(CreateViewModel)
                                                     .ToList();

                }

                _logger.WithCustomProperty("ResponseCodeCount", responseCodeViewModels.Count()).Debug(
                        "Response code view models created");

                onComplete.Invoke(
                    new CommandResult<IEnumerable<SurveyResponseCodeViewModel>>(responseCodeViewModels));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "GetResponseCodeListCommand exception");
                // Failures from either repository or from the mapping reach the caller as a
                // ServerError result carrying the exception message, instead of propagating.
                onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.ServerError,
                                                                      exception.Message)));
            }
        }

        /// <summary>
        /// Maps a survey-defined code. Codes at or above 200 copy IsDefinite, IsSelectable and
        /// AllowAppointment from the record, and lower codes use the starting model. Example: code
        /// 150 yields IsSelectable false, with IsDefinite and AllowAppointment null, whatever the
        /// record holds.
        /// </summary>
        private static SurveyResponseCodeViewModel CreateViewModel(ClientData.SurveyResponseCode surveyResponseCode)
        {
            SurveyResponseCodeViewModel createdViewModel;
            if (surveyResponseCode.ResponseCode >= 200)
            {
                createdViewModel = new SurveyResponseCodeViewModel
                    {
                        IsDefinite = surveyResponseCode.IsDefinite,
                        IsSelectable = surveyResponseCode.IsSelectable.Value,
                        AllowAppointment = surveyResponseCode.AllowAppointment
                    };
            }
            else
            {
                createdViewModel = GetStartingViewModelForSystemResponseCode;
            }
            // Set after either branch, so the code and description come from the record in both
            // cases.
            createdViewModel.Code = surveyResponseCode.ResponseCode;
            createdViewModel.Description = surveyResponseCode.Description;
            createdViewModel.IsDomainResponseCode = false;

            return createdViewModel;
        }

        /// <summary>
        /// Maps a domain code with the same split at 200 as the survey overload. Codes of 200 and
        /// up get fixed defaults instead: not definite, selectable, and no appointment setting.
        /// Example: domain code 210 becomes selectable with IsDefinite false.
        /// </summary>
        private static SurveyResponseCodeViewModel CreateViewModel(ClientData.ResponseCode domainResponseCode)
        {
            SurveyResponseCodeViewModel createdViewModel;
            if (domainResponseCode.Code < 200)
            {
                createdViewModel = GetStartingViewModelForSystemResponseCode;
            }
            else
            {
                createdViewModel = new SurveyResponseCodeViewModel
                    {
                        IsDefinite = false,
                        IsSelectable = true,
                        AllowAppointment = null
                    };
            }

            createdViewModel.Code = domainResponseCode.Code;
            createdViewModel.Description = domainResponseCode.Description;
            createdViewModel.IsDomainResponseCode = true;

            return createdViewModel;
        }

        /// <summary>
        /// Returns a fresh object on each read. Callers assign Code and Description onto it, so a
        /// shared instance would let one code's values leak into another.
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
    }
}
