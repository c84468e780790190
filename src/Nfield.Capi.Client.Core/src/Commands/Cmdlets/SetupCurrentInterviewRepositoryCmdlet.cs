/*
 * Resets the current interview repository and fills it from the start context for a new or resumed
 * interview. Survey, sampling point, address and test values are copied, and address sample data
 * is loaded from the address repository. Quota levels are stored as a compact JSON array. The
 * interview id is taken, in order, from temporary interview data when resuming, from a result for
 * the address, or from a paused interview; if none of these gives an id, a new GUID is used.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;

using TordeRia;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("SetupCurrentInterviewRepository")]
    internal class SetupCurrentInterviewRepositoryCmdlet : CmdletBase<CmdletParameters.SetupCurrentInterviewRepositoryParameters>
    {
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IInterviewWriter _interviewWriter;
        private readonly IAudioManager _audioManager;
        private readonly IAddressesRepository _addressesRepository;

        public SetupCurrentInterviewRepositoryCmdlet(
            ICurrentInterviewRepository currentInterviewRepository,
            IInterviewResultsRepository interviewResultsRepository,
            IAudioManager audioManager,
            IAddressesRepository addressesRepository,
            IInterviewWriter interviewWriter)
        {
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            Ensure.ArgumentNotNull(audioManager, nameof(audioManager));
            Ensure.ArgumentNotNull(addressesRepository, nameof(addressesRepository));
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));

            _currentInterviewRepository = currentInterviewRepository;
            _interviewResultsRepository = interviewResultsRepository;
            _audioManager = audioManager;
            _addressesRepository = addressesRepository;
            _interviewWriter = interviewWriter;
        }

        protected override void Execute(CmdletParameters.SetupCurrentInterviewRepositoryParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            _audioManager.ResetRefuseGlobalRecording(); //just in case...

            // Clear runs first, so no value from a previous interview survives. The assignments
            // below then refill the repository.
            _currentInterviewRepository.Clear();
            var interviewStartContext = parameters.InterviewStartContext;

            //save related surveyInfo
            _currentInterviewRepository.HasWorkPackage = interviewStartContext.HasWorkPackage;
            _currentInterviewRepository.IsTest = interviewStartContext.IsTest;
            _currentInterviewRepository.SurveyId = interviewStartContext.SurveyId;
            _currentInterviewRepository.SamplingPointId = interviewStartContext.SamplingPointId;
            _currentInterviewRepository.AddressId = interviewStartContext.AddressId;

            //save address sampleData
            _currentInterviewRepository.AddressSampleData = CreateInitialAddressSampleData(interviewStartContext);
            // Depends only on the start context and the resume flag, not on the values just
            // stored.
            _currentInterviewRepository.InterviewId = DetermineInterviewId(interviewStartContext, parameters.IsInterviewingResuming);
            // Quota levels: null in a test interview gives "[]", and "a;b" gives ["a","b"]. Null
            // outside a test leaves whatever Clear left.
            if (interviewStartContext.QuotaLevels == null && interviewStartContext.IsTest)
            {
                _currentInterviewRepository.QuotaLevels = new JArray().ToString(Formatting.None);
            }
            else if (interviewStartContext.QuotaLevels != null)
            {
                // Split keeps empty pieces, so "a;;b" gives three entries with an empty string in
                // the middle.
                var quotas = interviewStartContext.QuotaLevels.Split(';');

                _currentInterviewRepository.QuotaLevels = new JArray(quotas).ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when the sampling point or address id is null or
        /// empty, when the address is not found, or when it has no sample data. Otherwise it
        /// returns one name/value pair per sample data item, in order.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> CreateInitialAddressSampleData(
          IInterviewStartContext interviewStartContext)
        {
            var addressSampleData = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(interviewStartContext.SamplingPointId) ||
                string.IsNullOrEmpty(interviewStartContext.AddressId))
            {
                return addressSampleData;
            }

            var address = _addressesRepository.GetAddress(interviewStartContext.AddressId,
                interviewStartContext.SamplingPointId, interviewStartContext.SurveyId);
            if (address?.SampleData == null)
            {
                return addressSampleData;
            }

            foreach (var data in address.SampleData)
            {
                addressSampleData.Add(new KeyValuePair<string, string>(data.Name, data.Value));
            }

            return addressSampleData;
        }

        /// <summary>
        /// Each later source runs only while the id is still null or empty. A resumed temporary id
        /// therefore wins over a stored result, and a new GUID is the last resort.
        /// </summary>
        private string DetermineInterviewId(IInterviewStartContext interviewStartContext, bool isInterviewingResuming)
        {
            var interviewId = string.Empty;
            // Temporary data is read only when resuming and the writer reports that it is present.
            if (isInterviewingResuming && _interviewWriter.IsTempCapiInterviewDataPresent())
            {
                interviewId = _interviewWriter.GetInterviewTempData().InterviewId;
            }

            // The ids are checked only for null here, so empty strings still reach the lookup.
            if (string.IsNullOrEmpty(interviewId) &&
                interviewStartContext.AddressId != null && interviewStartContext.SamplingPointId != null)
            {
                var result = _interviewResultsRepository.FindResultByAddressId(interviewStartContext.AddressId,
                    interviewStartContext.SamplingPointId, interviewStartContext.SurveyId);
                if (result != null)
                {
                    interviewId = result.InterviewId;
                }
            }

            //case when InterviewResult was deleted, final too (for ends/diaries)
            if (string.IsNullOrEmpty(interviewId))
            {
                // Unlike the address lookup above, this runs even when the sampling point or
                // address id is null.
                var result = _interviewResultsRepository.FindPausedInterview(
                    interviewStartContext.SurveyId,
                    interviewStartContext.SamplingPointId,
                    interviewStartContext.AddressId);
                if (result != null)
                {
                    interviewId = result.InterviewId;
                }
            }

            if (string.IsNullOrEmpty(interviewId))
            {
                // A new GUID in its default hyphenated string form.
                interviewId = System.Guid.NewGuid().ToString();
            }

            return interviewId;
        }
    }
}
