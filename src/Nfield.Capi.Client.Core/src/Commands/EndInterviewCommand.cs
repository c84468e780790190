/*
 * Closes an interview run by stopping audio, forcing portrait orientation, and then taking one of
 * two paths chosen by the end reason. A SystemError end discards the ongoing data and marks the
 * address's last contact with that code. Any other reason saves data as allowed, records the
 * interview in active storage, navigates away and starts an auto sync. The parameter is kept in
 * _parameter so the private helpers can read it, which means each helper relies on Execute having
 * set it first. onComplete receives Ok on both paths once the work is done.
 */
using System;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.Nfield.InterviewEngine;
using TordeRia.Utilities;
using TordeRia.Nfield;
using InterviewOrientation = TordeRia.Nfield.InterviewEngine.InterviewOrientation;
using SystemResponseCode = TordeRia.Nfield.SystemResponseCode;

namespace Nfield.Capi.Client.Core.Commands
{
    [CommandDefinition("EndInterview")]
    public class EndInterviewCommand : CommandBase<EndInterviewCommandParameter>
    {
        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IActiveInterviewsStorageManager _activeInterviewStorageManager;
        private readonly IResponseCodeManager _responseCodeManager;
        private readonly IAudioManager _audioManager;
        private readonly IContactsRepository _contactsRepository;

        /// <summary>
        /// This is set at the start of every Execute. EndSavingData may raise its IsSuspended flag,
        /// and that value is what NavigateFromInterview then receives.
        /// </summary>
        private EndInterviewCommandParameter _parameter;

        public EndInterviewCommand(
            ICmdletInvoker cmdletInvoker, 
            IActiveInterviewsStorageManager activeInterviewStorageManager, 
            IResponseCodeManager responseCodeManager, 
            IAudioManager audioManager,
            IContactsRepository contactsRepository)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(activeInterviewStorageManager, "activeInterviewStorageManager");
            Ensure.ArgumentNotNull(responseCodeManager, "responseCodeManager");
            Ensure.ArgumentNotNull(audioManager, "audioManager");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");

            _cmdletInvoker = cmdletInvoker;
            _activeInterviewStorageManager = activeInterviewStorageManager;
            _responseCodeManager = responseCodeManager;
            _audioManager = audioManager;
            _contactsRepository = contactsRepository;
        }

        protected override void Execute(EndInterviewCommandParameter parameter, Action<CommandResult> onComplete)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");
            Ensure.ArgumentNotNull(onComplete, "onComplete");

            _parameter = parameter;

            // Global recording and playback are stopped before any data is stored or discarded.
            _audioManager.StopGlobalRecording();
            _audioManager.StopPlayback();

            _cmdletInvoker.SetScreenOrientation(InterviewOrientation.Portrait, true);

            // EndReason is an int compared as a SystemResponseCode, and only SystemError takes the
            // discard path.
            bool appCrashed = (SystemResponseCode)_parameter.EndReason == SystemResponseCode.SystemError;
            if (appCrashed)
            {
                EndWithoutSavingData();
            }
            else
            {
                EndSavingData();
            }
            
            onComplete(CommandResult.Ok);
        }

        private void EndSavingData()
        {
            // An Interrupted end skips storing location, ETag and paradata, signing, and the
            // appointment check. It still goes through storage management, cache cleanup,
            // navigation and sync.
            if ((SystemResponseCode)_parameter.EndReason != SystemResponseCode.Interrupted)
            {
                _cmdletInvoker.StoreLocation(_parameter.SurveyId, _parameter.InterviewId);
                _cmdletInvoker.StoreSurveyETag(_parameter.SurveyId, _parameter.InterviewId);
                _cmdletInvoker.StoreParaData(_parameter.SurveyId, _parameter.InterviewId);
                _cmdletInvoker.SignInterviewResult(_parameter.SurveyId, _parameter.InterviewId);

                // IsSuspended is only ever raised here, never cleared. A false value from the
                // caller becomes true when the survey lets this end reason take an appointment.
                if (_responseCodeManager.ResponseCodeAllowsAppointment(_parameter.SurveyId, _parameter.EndReason))
                {
                    _parameter.IsSuspended = true;
                }
            }

            // Active storage is updated before the current interview and web cache are cleaned and
            // before navigation.
            ManageInterviewStorage();
            _cmdletInvoker.CleanCurrentInterviewAndWebCache();
            _cmdletInvoker.NavigateFromInterview(_parameter.SurveyId, _parameter.InterviewId, _parameter.AddressId, _parameter.SamplingPointId, _parameter.IsSuspended, dataSaved: true);
            _cmdletInvoker.KickoffAutoSync(_parameter.SurveyId);
        }

        private void EndWithoutSavingData()
        {
            // Crashed interviews won't have AddressId, 
            if (!string.IsNullOrEmpty(_parameter.AddressId))
            {
                UpdateContact();
            }

            // Deletion runs after any contact update and before navigation, which is told
            // dataSaved false. IsSuspended is passed on exactly as the caller supplied it.
            _cmdletInvoker.DeleteOnGoingInterviewData(_parameter.SurveyId, _parameter.InterviewId, _parameter.SamplingPointId, _parameter.AddressId);

            _cmdletInvoker.NavigateFromInterview(_parameter.SurveyId, _parameter.InterviewId, _parameter.AddressId, _parameter.SamplingPointId, _parameter.IsSuspended, dataSaved: false);
        }

        private void ManageInterviewStorage()
        {
            // Only StoppedByInterviewer removes the interview from active storage. Every other
            // reason that reaches here, Interrupted included, adds it.
            if ((SystemResponseCode)_parameter.EndReason == SystemResponseCode.StoppedByInterviewer)
            {
                _activeInterviewStorageManager.Remove(_parameter.SurveyId, _parameter.InterviewId);
            }
            else
            {
                _activeInterviewStorageManager.Add(_parameter.SurveyId, _parameter.InterviewId);
            }
        }

        private void UpdateContact()
        {
            // The last contact for the address gets the SystemError response code. A single UtcNow
            // value fills both the interview and contact end dates, so they match exactly.
            var lastContact = _contactsRepository.GetLastContactForAddress(_parameter.AddressId, _parameter.SamplingPointId, _parameter.SurveyId);
            lastContact.ResponseCode = (int)SystemResponseCode.SystemError;

            var endInterviewDate = DateTime.UtcNow;
            var localEndInterviewDate = endInterviewDate.ToLocalTimeString();
            lastContact.EndInterviewDate = endInterviewDate;
            lastContact.LocalEndInterviewDate = localEndInterviewDate;
            lastContact.EndContactDate = endInterviewDate;
            lastContact.LocalEndContactDate = localEndInterviewDate;

            _contactsRepository.UpdateContact(lastContact);
        }
    }
}
