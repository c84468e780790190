/*
 * Returns every survey of the domain as view models, sorted by survey name. After the list is
 * built, and only when automated interview storing is enabled, it checks for saved temporary
 * interview data and asks the dialog plugin to offer resuming it before the callback runs.
 * Failures while building the list become a ServerError result. Failures in the ongoing-interview
 * check are only logged and never affect the list result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.Factories;
using Nfield.Capi.Client.Core.Model;
using TordeRia;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.Logging;
using Nfield.Capi.Client.Core.Plugins;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("GetSurveyList")]
    public class GetSurveyListCommand : CommandWithoutParametersBase
    {
        readonly ILogger _logger;
        readonly ISurveysRepository _surveysRepository;
        private readonly ISurveyViewModelFactory _surveyViewModelFactory;
        private readonly IDialogPlugin _dialogPlugin;
        private readonly IInterviewWriter _interviewWriter;
        private readonly IApplicationSettings _applicationSettings;

        public GetSurveyListCommand(
                ILogger logger
                , ISurveysRepository surveysRepository
                , ISurveyViewModelFactory surveyViewModelFactory
                , IDialogPlugin dialogPlugin
                , IInterviewWriter interviewWriter
                , IApplicationSettings applicationSettings
            )
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(dialogPlugin, "dialogPlugin");
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            Ensure.ArgumentNotNull(applicationSettings, "applicationSettings");

            _surveysRepository = surveysRepository;
            _surveyViewModelFactory = surveyViewModelFactory;
            _logger = logger.ForContext(GetType());
            _dialogPlugin = dialogPlugin;
            _interviewWriter = interviewWriter;
            _applicationSettings = applicationSettings;
        }

        protected override void Execute(Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(onComplete, "onComplete");
            try
            {
                // OrderBy is deferred, so the Count in the log and the Select below each enumerate
                // the sorted sequence.
                var surveyDataList = _surveysRepository.FindSurveysForDomain().OrderBy(s => s.SurveyName);

                _logger.WithCustomProperty("SurveyCount", surveyDataList.Count()).Debug(
                    "Getting surveys");

                // ToList forces the mapping to run inside the try, so factory exceptions become a
                // ServerError result.
                var surveyViewModelList = surveyDataList.Select(surveyData=> 
                {
                    var svm = _surveyViewModelFactory.CreateSurveyViewModel(surveyData);
                    return svm;

                }).ToList();

                // The dialog is shown before onComplete, so the callback runs only after
                // ShowResumeOngoingInterviewDialog returns.
                if (_applicationSettings.InterviewAutomatedStoringEnabled)
                {
                    ShowOngoingInterviewDialog();
                }

                onComplete.Invoke(new CommandResult<IEnumerable<SurveyViewModel>>(surveyViewModelList));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "GetSurveyListCommand exception");
                onComplete.Invoke(new CommandResult(new CommandStatus(CommandStatusCode.ServerError, exception.Message)));
            }
        }

        /// <summary>
        /// Catches every exception itself, so a failure reading the temp data or showing the dialog
        /// is logged and the survey list is still delivered.
        /// </summary>
        private void ShowOngoingInterviewDialog()
        {
            try
            {
                // Temp data is read only after its presence is confirmed. When none is present, no
                // dialog is shown.
                if (_interviewWriter.IsTempCapiInterviewDataPresent())
                {
                    var tempData = _interviewWriter.GetInterviewTempData();
                    _dialogPlugin.ShowResumeOngoingInterviewDialog(tempData);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "GetSurveyListCommand retreive ongoing interview exception");
            }
        }

    }
}
