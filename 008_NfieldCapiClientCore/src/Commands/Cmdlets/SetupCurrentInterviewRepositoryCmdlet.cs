/*
 * Prepares the current-interview repository for a new interview from an interview start context.
 * Execute resets the refusal of global recording and clears the repository. It then copies the
 * context's flags and ids into the repository, together with the address's sample data, an
 * interview id and, when present, the quota levels as a JSON array. The interview id reuses a
 * stored result for the address, then a paused interview, and only otherwise a new GUID, so
 * restarting at the same address keeps the same interview id.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Nfield.Capi.Client.Core.CommandParameters;
    using Nfield.Capi.Client.Core.Repositories;
    using TordeRia.Nfield.Models;

    [CmdletDefinition("SetupCurrentInterviewRepository")]
    internal class SetupCurrentInterviewRepositoryCmdlet : CmdletBase<CmdletParameters.SetupCurrentInterviewRepositoryParameters>
    {
        private readonly Media.IAudioManager _audioManager;

        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IAddressesRepository _addressesRepository;

        public SetupCurrentInterviewRepositoryCmdlet(
            ICurrentInterviewRepository currentInterviewRepository,
            IInterviewResultsRepository interviewResultsRepository,
            Media.IAudioManager audioManager,
            IAddressesRepository addressesRepository)
        {
            _currentInterviewRepository = currentInterviewRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _audioManager = audioManager;
            _addressesRepository = addressesRepository;
        }

        protected override void Execute(CmdletParameters.SetupCurrentInterviewRepositoryParameters parameters)
        {
            TordeRia.Ensure.ArgumentNotNull(parameters, "parameters");

            _audioManager.ResetRefuseGlobalRecording();

            // Clear runs before the assignments so nothing from the previous interview survives.
            // QuotaLevels is set only when the context has them, and without this Clear an earlier
            // value would remain.
            _currentInterviewRepository.Clear();
            var context = parameters.InterviewStartContext;
            this._currentInterviewRepository.HasWorkPackage = context.HasWorkPackage;
            this._currentInterviewRepository.IsTest = context.IsTest;
            this._currentInterviewRepository.SurveyId = context.SurveyId;
            this._currentInterviewRepository.SamplingPointId = context.SamplingPointId;
            this._currentInterviewRepository.AddressId = context.AddressId;
            this._currentInterviewRepository.AddressSampleData = CreateInitialAddressSampleData(context);
            this._currentInterviewRepository.InterviewId = DetermineInterviewId(context);
            if (context.QuotaLevels != null)
            {
                // Split on ';' and stored as compact JSON text. Example: "18-24;Female" becomes
                // ["18-24","Female"], and an empty string becomes [""].
                var array = new JArray(context.QuotaLevels.Split(';'));
                _currentInterviewRepository.QuotaLevels = array.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the sampling point or address id is null or
        /// empty, or when the address or its sample data is not found. Otherwise it returns one
        /// name/value pair per sample data entry, in the address's order.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> CreateInitialAddressSampleData(IInterviewStartContext interviewStartContext)
        {
            var result = new List<KeyValuePair<string, string>>();

            if (string.IsNullOrEmpty(interviewStartContext.SamplingPointId) || string.IsNullOrEmpty(interviewStartContext.AddressId))
            {
                return result;
            }

            var address = this._addressesRepository.GetAddress(interviewStartContext.AddressId, interviewStartContext.SamplingPointId, interviewStartContext.SurveyId);
            if (address == null || address.SampleData == null)
            {
                return result;
            }

            foreach (var sampleData in address.SampleData)
            {
                result.Add(new KeyValuePair<string, string>(sampleData.Name, sampleData.Value));
            }

            return result;
        }

        /// <summary>
        /// Tries in turn a stored result for this address (only when AddressId is not null), then a
        /// paused interview, then a new GUID. An empty id from either lookup counts as not found
        /// and falls through to the next step.
        /// </summary>
        private string DetermineInterviewId(IInterviewStartContext interviewStartContext)
        {
            var interviewId = string.Empty;
            if (interviewStartContext.AddressId != null)
            {
                var existingInterview = this._interviewResultsRepository.FindResultByAddressId(interviewStartContext.AddressId, interviewStartContext.SamplingPointId, interviewStartContext.SurveyId);
                if (existingInterview != null)
                {
                    interviewId = existingInterview.InterviewId;
                }
            }

            if (string.IsNullOrEmpty(interviewId))
            {
                // Also reached when AddressId is null, so the paused lookup then runs with a null
                // address.
                InterviewResult pausedInterview = this._interviewResultsRepository.FindPausedInterview(interviewStartContext.SurveyId, interviewStartContext.SamplingPointId, interviewStartContext.AddressId);
                if (pausedInterview != null)
                {
                    interviewId = pausedInterview.InterviewId;
                }
            }

            if (string.IsNullOrEmpty(interviewId))
            {
                // Guid.ToString gives the 36-character hyphenated form.
                interviewId = Guid.NewGuid().ToString();
            }

            return interviewId;
        }
    }
}
