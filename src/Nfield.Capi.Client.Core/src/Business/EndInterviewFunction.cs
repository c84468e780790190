/*
 * Ends an interview in one of two ways. The end reason is what decides between them. First, audio
 * recording and playback are stopped and the screen orientation is reset. If the interviewer reset
 * the interview, its ongoing data is discarded. Otherwise location, survey ETag and paradata are
 * stored, the result is signed, the active-interview tracking is updated, the cache is cleared and
 * auto sync is started. The private steps all read the parameter that Execute stores in a field,
 * and they write their appointment and location-validation flags back into it. Execute then
 * returns that same instance to the caller.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using TordeRia.Utilities;
using Serilog;
using ILogger = Serilog.ILogger;
using InterviewOrientation = TordeRia.Nfield.InterviewEngine.InterviewOrientation;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Commands.Cmdlets;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia.Nfield.InterviewEngine;
using Nfield.Capi.Client.Core.Media;

namespace Nfield.Capi.Client.Core.Business
{
    [Binding(typeof(IEndInterviewFunction), Behavior = BindingBehavior.Singleton)]
    public class EndInterviewFunction : IEndInterviewFunction
    {
        private ILogger _logger;

        private readonly ICmdletInvoker _cmdletInvoker;
        private readonly IActiveInterviewsStorageManager _activeInterviewStorageManager;
        private readonly IResponseCodeManager _responseCodeManager;

        private readonly ISurveySettingsRepository _surveySettingsRepository;
        private readonly ISurveyParaDataRepository _paraDataRepository;

        private readonly IAudioManager _audioManager;

        private readonly IContactsRepository _contactsRepository;

        /// <summary>
        /// Set at the start of each Execute call and read by every private step. The flags are
        /// written into this instance, and the same instance is returned.
        /// </summary>
        private EndInterviewParameter _parameter;

        public EndInterviewFunction(ILogger logger, ICmdletInvoker cmdletInvoker, IActiveInterviewsStorageManager activeInterviewStorageManager, ISurveyParaDataRepository paraDataRepository, ISurveySettingsRepository surveySettingsRepository, IResponseCodeManager responseCodeManager, IAudioManager audioManager, IContactsRepository contactsRepository)
        {
            Ensure.ArgumentNotNull(cmdletInvoker, "cmdletInvoker");
            Ensure.ArgumentNotNull(paraDataRepository, "paraDataRepository");
            Ensure.ArgumentNotNull(surveySettingsRepository, "surveySettingsRepository");
            Ensure.ArgumentNotNull(activeInterviewStorageManager, "activeInterviewStorageManager");
            Ensure.ArgumentNotNull(responseCodeManager, "responseCodeManager");
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(audioManager, "audioManager");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");

            _logger = logger;
            _cmdletInvoker = cmdletInvoker;
            _activeInterviewStorageManager = activeInterviewStorageManager;
            _responseCodeManager = responseCodeManager;
            _surveySettingsRepository = surveySettingsRepository;
            _paraDataRepository = paraDataRepository;
            _audioManager = audioManager;
            _contactsRepository = contactsRepository;
        }


        public EndInterviewParameter Execute(EndInterviewParameter parameter)
        {
            Ensure.ArgumentNotNull(parameter, "parameter");

            _parameter = parameter;
            
            // Attaches the interview's identifiers and end reason to the logger, so every later
            // log entry from this call carries them.
            _logger = _logger.ForContext("Type", GetType().Name)
                .ForContext("SurveyId", _parameter.SurveyId)
                .ForContext("InterviewId", _parameter.InterviewId)
                .ForContext("SamplingPointId", _parameter.SamplingPointId)
                .ForContext("AddressId", _parameter.AddressId)
                .ForContext("EndReason", _parameter.EndReason);

            _logger.Debug("ExecutingAsync EndInterviewFunction");

            try
            {
                // Audio and orientation are reset before the branch, so they are stopped whether
                // the data is saved, discarded or fails to store.
                _audioManager.StopGlobalRecording();
                _audioManager.StopPlayback();
                _cmdletInvoker.SetScreenOrientation(InterviewOrientation.None, true);

                // Only an interviewer reset discards data. Every other end reason, system errors
                // included, goes through the saving path.
                if (_parameter.EndReason == (int)TordeRia.Nfield.SystemResponseCode.ResetByInterviewer)
                {
                    EndWithoutSavingData();
                }
                else
                {
                    EndSavingData();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown. The caller gets the parameter back
                // with whatever flags were set before the failure.
                _logger.Error(e, "Error trying to end interview: " + e.Message);
            }

            return _parameter;
        }

        private void EndSavingData()
        {
            _logger.Debug("EndSavingData");

            // The flags are only recomputed when storing succeeded. On a system error they keep
            // the values the caller passed in.
            if (StoreDataAndSign(_parameter.SurveyId, _parameter.InterviewId, _parameter.EndReason))
            {
                // A suspended interview always allows an appointment. Otherwise the response code
                // manager decides from the survey and the end reason.
                _parameter.AllowCreateAppointment = _parameter.IsSuspended || _responseCodeManager.ResponseCodeAllowsAppointment(_parameter.SurveyId, _parameter.EndReason);
                // Location validation is only checked when no appointment is allowed, so the two
                // flags are never both set by this step.
                _parameter.AllowLocationValidation = !_parameter.AllowCreateAppointment && LocationValidationPageNeeded(_parameter.SurveyId, _parameter.InterviewId);
            }
            
            // Runs even when storing was skipped. Only a Successful end removes the interview from
            // active storage.
            ManageInterviewStorage(_parameter.SurveyId, _parameter.InterviewId, _parameter.EndReason);

            _cmdletInvoker.CleanCurrentInterviewAndWebCache();
            _cmdletInvoker.KickoffAutoSync(_parameter.SurveyId);
        }

        private void EndWithoutSavingData()
        {
            _logger.Debug("EndWithoutSavingData");
            // A reset interview never asks for location validation.
            _parameter.AllowLocationValidation = false;

            var isSamplingPoint = !string.IsNullOrEmpty(_parameter.SamplingPointId);
            var isAddress = !string.IsNullOrEmpty(_parameter.AddressId);

            // Both a sampling point id and an address id must be non-empty to allow an appointment
            // and close the contact. Otherwise AllowCreateAppointment keeps its incoming value.
            if (isSamplingPoint & isAddress)
            {
                _parameter.AllowCreateAppointment = true;
                UpdateContact();
            }

            // The ongoing data is deleted in every reset case, after any contact update.
            _cmdletInvoker.DeleteOnGoingInterviewData(_parameter.SurveyId, _parameter.InterviewId, _parameter.SamplingPointId, _parameter.AddressId);
        }

        /// <summary>
        /// Closes the latest contact for the current address by writing response code 105. One
        /// captured UTC instant and its local-time string are used for both the interview end and
        /// the contact end, so all four stamps agree.
        /// </summary>
        private void UpdateContact()
        {
            _logger.Debug("UpdateContact");
            var contact = _contactsRepository.GetLastContactForAddress(_parameter.AddressId, _parameter.SamplingPointId, _parameter.SurveyId);

            contact.ResponseCode = 105;

            var nowUtc = DateTime.UtcNow;
            var nowLocalString = nowUtc.ToLocalTimeString();

            contact.EndInterviewDate = nowUtc;
            contact.LocalEndInterviewDate = nowLocalString;
            contact.EndContactDate = nowUtc;
            contact.LocalEndContactDate = nowLocalString;

            _contactsRepository.UpdateContact(contact);
        }

        /// <summary>
        /// For any end reason except SystemError, stores location, survey ETag and paradata, signs
        /// the result in that order, and returns true. For SystemError nothing is stored and false
        /// is returned.
        /// </summary>
        protected internal bool StoreDataAndSign(string surveyId, string interviewId, int endReason)
        {
            _logger.Debug("StoreDataAndSign");
            if (endReason != (int)TordeRia.Nfield.SystemResponseCode.SystemError)
            {
                _cmdletInvoker.StoreLocation(surveyId, interviewId);
                _cmdletInvoker.StoreSurveyETag(surveyId, interviewId);
                _cmdletInvoker.StoreParaData(surveyId, interviewId);
                _cmdletInvoker.SignInterviewResult(surveyId, interviewId);

                return true;
            }

            // The exception is only built to attach an error entry to the log. It is never thrown.
            _logger.Error(new Exception("Error Saving Interview Data"), $"EndReason: {_parameter.EndReason}");

            return false;
        }

        private void ManageInterviewStorage(string surveyId, string interviewId, int endReason)
        {
            // Successful removes the interview from active storage. Every other reason, for
            // example a suspended end, passes it to Add instead.
            if (endReason == (int)TordeRia.Nfield.SystemResponseCode.Successful)
            {
                _activeInterviewStorageManager.Remove(surveyId, interviewId);
            }
            else
            {
                _activeInterviewStorageManager.Add(surveyId, interviewId);
            }
        }

        /// <summary>
        /// Reads the LocationInfo paradata value, which is null when there is no entry, and the
        /// survey's validation flag and required accuracy. It then lets the cmdlet invoker decide
        /// whether the validation screen is shown. More than one LocationInfo entry makes
        /// SingleOrDefault throw, and that exception reaches the catch in Execute.
        /// </summary>
        private bool LocationValidationPageNeeded(string surveyId, string interviewId)
        {
            var paraData = _paraDataRepository.GetParaData(surveyId, interviewId).SingleOrDefault(p => p.ParaDataType == "LocationInfo")?.Value;
            var surveySettings = _surveySettingsRepository.GetSurveySettings(surveyId).ToList();
            var isLocationValidationRequired = surveySettings.GetSettingValue<bool>(SurveySettingDefinition.SurveyLocationValidation);
            var requiredAccuracy = surveySettings.GetSettingValue<int>(SurveySettingDefinition.SurveyLocationAccuracy);
            return _cmdletInvoker.ShowLocationValidationScreen(isLocationValidationRequired, requiredAccuracy, (JObject)paraData);
        }
    }
}
