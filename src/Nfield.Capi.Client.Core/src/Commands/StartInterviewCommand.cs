/*
 * Starts or resumes an interview for a survey as an asynchronous command. It reports success to
 * the caller first, waits briefly, then starts location capture, fills in default quota levels for
 * test runs and records the contact's interview start time. It then sets up the interview
 * repository and navigates to the interview screen. Most steps go through the injected cmdlet
 * invoker. The parameter object is changed in place before it is handed to the repository setup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Counters;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("StartInterview", true)]
    public class StartInterviewCommand : CommandBaseAsync<StartInterviewCommandParameter>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly ISurveyLocationCapture _surveyLocationCapture;
        private readonly IPerformanceMeter _performanceMeter;
        private readonly IInterviewWriter _interviewWriter;
        private readonly ICurrentUser _currentUser;

        public StartInterviewCommand(
            ICmdletInvoker cmdletInvoker, 
            ISurveyLocationCapture surveyLocationCapture,
            IPerformanceMeter performanceMeter,

            ISurveySettingsRepository surveySettingsRepository,

            IInterviewWriter interviewWriter,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, nameof(cmdletInvoker));
            Ensure.ArgumentNotNull(surveyLocationCapture, nameof(surveyLocationCapture));
            Ensure.ArgumentNotNull(performanceMeter, nameof(performanceMeter));
            Ensure.ArgumentNotNull(surveySettingsRepository, nameof(surveySettingsRepository));
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));;

            _cmdletInvoker = cmdletInvoker;
            _surveyLocationCapture = surveyLocationCapture;
            _performanceMeter = performanceMeter;
            _currentUser = currentUser;
            _interviewWriter = interviewWriter;
        }
        
        /// <summary>
        /// Success is reported through onComplete before any interview work runs, so a failure in
        /// the later steps is not sent back through onComplete; it surfaces only through the
        /// returned task.
        /// </summary>
        protected override async Task ExecuteAsync(StartInterviewCommandParameter parameter, Action<CommandResult> onComplete, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(parameter, nameof(parameter));
            Ensure.ArgumentNotNull(onComplete, nameof(onComplete));
            Unused.Parameter(cancellationToken);
            
            _performanceMeter.Start("StartInterviewCommand Start Interview");
            
            onComplete(CommandResult.Ok);

            // Waits 100 ms after reporting completion; if the token is cancelled, the delay throws
            // and every later step is skipped.
            await Task.Delay(100, cancellationToken).ConfigureAwait(false);

            var surveyId = parameter.SurveyId;


            // The second argument is true here, the same flag the location tracking command fills
            // from its AutoStop parameter.
            await _surveyLocationCapture.StartLocationCaptureAsync(surveyId, true).ConfigureAwait(false);

            // An empty JObject prints as "{}", so a test interview with null or empty QuotaLevels
            // gets that text, while an explicit value is kept.
            if (parameter.IsTest && String.IsNullOrEmpty(parameter.QuotaLevels))
            {
                // Hook up the test interview, if QuotaLevels wasn't specifically set
                parameter.QuotaLevels = new JObject().ToString();
            }

            // The contact start time is recorded only when all three identifiers are non-empty;
            // otherwise this step is skipped without any message.
            if (!String.IsNullOrEmpty(parameter.AddressId) && !String.IsNullOrEmpty(parameter.SamplingPointId) && !String.IsNullOrEmpty(parameter.SurveyId))
            {
                _cmdletInvoker.AddInterviewStartTimeToCurrentContact(parameter.AddressId, parameter.SamplingPointId, parameter.SurveyId);
            }

            var interviewerId = _currentUser.InterviewerId;

            // QuotaLevels must already be settled at this point, because the whole parameter
            // object is passed to the repository setup.
            _cmdletInvoker.SetupCurrentInterviewRepository(parameter, parameter.IsInterviewingResuming);

            // Recovery dates are stored only when resuming and temporary interview data is found.
            if (parameter.IsInterviewingResuming && _interviewWriter.IsTempCapiInterviewDataPresent())
            {
                _cmdletInvoker.StoreRecoveryDatesParaData();
            }

            // For example, IsInterviewingResuming set to true gives StartInterviewType.Resume, and
            // false gives Start.
            var type = parameter.IsInterviewingResuming ? StartInterviewType.Resume : StartInterviewType.Start;
            _cmdletInvoker.NavigateToInterview(surveyId, interviewerId, type);

          
        }
    }
}
