/*
 * Leaves the running interview in one of three ways, chosen by the parameter. Suspend and
 * save-and-stop both navigate to the interview URL with "pause" or "stop" appended, while a plain
 * exit discards the interview locally. Before any branch, recording is stopped, playback is
 * stopped if active, and portrait orientation is forced. The discard path reads the survey,
 * sampling point, address and interview ids from the current-interview repository, then cleans up
 * results, temporary data and captured media, marks the address's last contact as ended, and
 * navigates back out. Whichever path runs, the caller is told Ok and the state manager returns to
 * its default.
 */
using System;
using System.Globalization;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Nancy;
using Nfield.Capi.Client.Core.Providers;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.Models;
using TordeRia.Utilities;
using Serilog;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("ExitInterview")]
    public class ExitInterviewCommand : CommandBase<ExitInterviewCommandParameter>
    {
        private readonly INavigationProvider _navigationProvider;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IContactsRepository _contactsRepository;
        private readonly IAudioManager _audioManager;
        private readonly ILogger _log;
        private readonly IOrientationProvider _orientationProvider;
        private readonly ICurrentInterviewManager _currentInterviewManager;
        private readonly IStateManager _stateManager;
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IInterviewWriter _interviewWriter;
        private readonly ICapturedMediaFileCleaner _capturedMediaFileCleaner;

        public ExitInterviewCommand(
            INavigationProvider navigationProvider,
            IInterviewResultsRepository interviewResultsRepository,
            ICurrentInterviewRepository currentInterviewRepository,
            IContactsRepository contactsRepository,
            IAudioManager audioManager,
            ILogger log,
            IOrientationProvider orientationProvider,
            ICurrentInterviewManager currentInterviewManager,
            IStateManager stateManager,
            ICmdletInvoker cmdletInvoker,
            IInterviewWriter interviewWriter,
            ICapturedMediaFileCleaner capturedMediaFileCleaner)
        {
            Ensure.ArgumentNotNull(navigationProvider, "navigationProvider");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(audioManager, "audioManager");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(orientationProvider, "orientationProvider");
            Ensure.ArgumentNotNull(currentInterviewManager, "currentInterviewManager");
            Ensure.ArgumentNotNull(stateManager, "stateManager");
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
            Ensure.ArgumentNotNull(capturedMediaFileCleaner, "capturedMediaFileCleaner");

            _navigationProvider = navigationProvider;
            _interviewResultsRepository = interviewResultsRepository;
            _currentInterviewRepository = currentInterviewRepository;
            _contactsRepository = contactsRepository;
            _audioManager = audioManager;
            // The logger is bound to this type's context, so its entries carry the command as
            // their source.
            _log = log.ForContext(GetType());
            _orientationProvider = orientationProvider;
            _currentInterviewManager = currentInterviewManager;
            _stateManager = stateManager;
            _cmdletInvoker = cmdletInvoker;
            _interviewWriter = interviewWriter;
            _capturedMediaFileCleaner = capturedMediaFileCleaner;
        }

        protected override void Execute(ExitInterviewCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            _audioManager.StopGlobalRecording();
            // Playback is stopped only when audio is playing; recording is stopped
            // unconditionally.
            if (_audioManager.IsPlaying)
            {
                _audioManager.StopPlayback();
            }
            _orientationProvider.SetRequiredOrientation(InterviewOrientation.Portrait, true);

            try
            {
                // Suspend is checked first, so a parameter with both Suspend and SaveData set
                // pauses rather than stops; both saving branches require a Url, and Ensure rejects
                // a null one.
                if (parameter.Suspend)
                {
                    Ensure.ArgumentNotNull(parameter.Url, "Url");
                    ExitAndSaveData(parameter.Url.AbsoluteUri, "pause");
                }
                else if (parameter.SaveData)
                {
                    Ensure.ArgumentNotNull(parameter.Url, "Url");
                    ExitAndSaveData(parameter.Url.AbsoluteUri, "stop");
                }
                else
                {
                    ExitWithoutSavingData();
                }
            }
            finally
            {
                // Because this runs in finally, Ok is reported and the state manager reset even
                // when a branch throws, for example on a null Url; the exception still propagates
                // out of Execute after these two calls.
                onComplete(CommandResult.Ok);
                _stateManager.OnDefault();
            }
        }

        /// <summary>
        /// Builds the page URL with invariant formatting as url, a slash and the action, so a url
        /// ending in ".../interview/7" with action "pause" becomes ".../interview/7/pause", then
        /// navigates there.
        /// </summary>
        private void ExitAndSaveData(string url, string action)
        {
            var pageUrl = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", url, action);
            _navigationProvider.GoToUrl(pageUrl, null, false);
        }

        private void ExitWithoutSavingData()
        {
            // The four ids are read once up front and reused by every cleanup call below,
            // including the final navigation.
            var surveyId = _currentInterviewRepository.SurveyId;
            var samplingPointId = _currentInterviewRepository.SamplingPointId;
            var addressId = _currentInterviewRepository.AddressId;
            var interviewId = _currentInterviewRepository.InterviewId;
            // hasAddress treats only null or empty as missing, while UpdateContact below also
            // treats a whitespace-only address as missing.
            var hasAddress = !String.IsNullOrEmpty(addressId);

            // A paused result found for this survey, sampling point and address is deleted only
            // when there is no address; with an address present it is left in place.
            var pausedResult = _interviewResultsRepository.FindPausedInterview(surveyId, samplingPointId, addressId);
            if ((pausedResult != null) && !hasAddress)
            {
                _log.Warning("Paused interview, but no address found. Deleting result.");
                _interviewResultsRepository.DeleteResult(pausedResult);
            }

            _currentInterviewManager.RemoveCurrentInterview();
            _interviewWriter.DeleteTempCapiInterviewData();

            UpdateContact();
            // An empty keep-list means that none of the interview's captured media files is exempt
            // from cleaning.
            _capturedMediaFileCleaner.CleanInterviewFilesExcept(surveyId, interviewId, new string[0]);
            // The two false arguments differ from EndInterviewCommand, which passes the suspension
            // flag and true to the same call.
            _cmdletInvoker.NavigateFromInterview(surveyId, interviewId, addressId, samplingPointId, false, false);
        }

        /// <summary>
        /// Does nothing unless the address, sampling point and survey ids are all non-blank;
        /// otherwise it closes the address's most recent contact.
        /// </summary>
        private void UpdateContact()
        {
            var addressId = _currentInterviewRepository.AddressId;
            var samplingPointId = _currentInterviewRepository.SamplingPointId;
            var surveyId = _currentInterviewRepository.SurveyId;

            if (!string.IsNullOrWhiteSpace(addressId) && !string.IsNullOrWhiteSpace(samplingPointId) && !string.IsNullOrWhiteSpace(surveyId))
            {
                var contact = _contactsRepository.GetLastContactForAddress(addressId, samplingPointId, surveyId);
                contact.ResponseCode = 105;
                // A single UtcNow reading is used for both the interview end and the contact end,
                // so the two UTC values are identical, and so are their local-time strings.
                var endContactDate = DateTime.UtcNow;
                var localEndContactDate = endContactDate.ToLocalTimeString();
                contact.EndInterviewDate = endContactDate;
                contact.LocalEndInterviewDate = localEndContactDate;
                contact.EndContactDate = endContactDate;
                contact.LocalEndContactDate = localEndContactDate;

                _log.WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("AddressId", addressId)
                    .WithCustomProperty("SamplingPointId", samplingPointId)
                    .Verbose("Updating contact for address");

                _contactsRepository.UpdateContact(contact);
            }
        }
    }
}
