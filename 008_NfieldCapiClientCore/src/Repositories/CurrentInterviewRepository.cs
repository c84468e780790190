/*
 * Holds the state of the interview in progress (survey, sampling point, address, interview id,
 * test flag, selected quota levels) in settable properties, and combines it with injected
 * repositories to read quota data and save results. Callers set SurveyId, SamplingPointId and
 * AddressId first, because the survey, quota, paused-interview and contact lookups all key on
 * them. StoreData is the main path: it copies the sample record, stamps the result with the
 * current state, recomputes quota levels, closes the last contact when contact attempts are
 * captured, adds or updates the result, updates survey counts and writes answers back into the
 * address sample data. Clear resets the ids, flags and quota levels, but leaves AddressSampleData,
 * ErrorMessages, Styles and the stored sample record as they are.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Extensions;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Nfield.Models;
using TordeRia.Utilities;
using System;

namespace Nfield.Capi.Client.Core.Repositories
{
    [Binding(typeof(ICurrentInterviewRepository), Behavior = BindingBehavior.OncePerRequest)]
    public class CurrentInterviewRepository : MarshalByRefObject, ICurrentInterviewRepository
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewQuotaProcessor _interviewQuotaProcessor;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IInterviewServiceState _interviewServiceState;
        private readonly IQuotaProvider _quotaProvider;
        private readonly IContactsRepository _contactsRepository;
        private readonly ICapiLocationTracker _locationTracker;
        private readonly IAddressesRepository _addressesRepository;
        private readonly ISurveyCountUpdate _surveyCountUpdate;

        public CurrentInterviewRepository(
            ISurveysRepository surveysRepository, IInterviewQuotaProcessor interviewQuotaProcessor, IInterviewResultsRepository interviewResultsRepository, ISurveyParaDataRepository surveyParaDataRepository, IInterviewServiceState interviewServiceState, IQuotaProvider quotaProvider, IContactsRepository contactsRepository, ICapiLocationTracker locationTracker, IAddressesRepository addressesRepository, ISurveyCountUpdate surveyCountUpdate)
        {
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(interviewQuotaProcessor, "interviewQuotaProcessor");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            Ensure.ArgumentNotNull(interviewServiceState, "interviewServiceState");
            Ensure.ArgumentNotNull(quotaProvider, "quotaProvider");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(locationTracker, "locationTracker");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(surveyCountUpdate, "surveyCountUpdate");

            _surveysRepository = surveysRepository;
            _interviewQuotaProcessor = interviewQuotaProcessor;
            _interviewResultsRepository = interviewResultsRepository;
            _interviewServiceState = interviewServiceState;
            _quotaProvider = quotaProvider;
            _contactsRepository = contactsRepository;
            _locationTracker = locationTracker;
            _addressesRepository = addressesRepository;
            _surveyCountUpdate = surveyCountUpdate;
        }
        public void Clear()
        {
            IsTest = false;

            SurveyId = null;
            QuotaLevels = null;
            HasWorkPackage = false;
            SamplingPointId = null;
            AddressId = null;
            InterviewId = null;
        }

        /// <summary>
        /// Recomputes the quota levels from the sample record and stores them on this instance, so
        /// later QuotaVariables and StoreData calls see them. It then returns whatever string the
        /// count update gives back for those levels.
        /// </summary>
        public string GetPendingQuotaTree(IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            var survey = FindSurvey();
            QuotaLevels = DetectQuotaLevels(survey, sampleRecord);
            return _surveyCountUpdate.IncrementSuccessfulCount(survey, SamplingPointId, QuotaLevels, true);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<KeyValuePair<string, string>> QuotaVariables
        {
            get
            {
                var survey = FindSurvey();
                var quotasAsJson = _quotaProvider.GetQuota(survey, SamplingPointId);

                // Returns an empty sequence when no levels are selected or the survey has no quota
                // for this sampling point. This check is needed because JObject.Parse and
                // JArray.Parse throw on empty text.
                if (string.IsNullOrEmpty(QuotaLevels) || string.IsNullOrEmpty(quotasAsJson))
                {
                    return Enumerable.Empty<KeyValuePair<string, string>>();
                }

                // The quota is parsed as a JSON object tree and the selected levels as a JSON
                // array, which the processor uses to pick out variables.
                var quotaTree = JObject.Parse(quotasAsJson);
                var selectedLevels = JArray.Parse(QuotaLevels);
                return _interviewQuotaProcessor.ExtractVariables(quotaTree, selectedLevels);
            }
        }

        public bool IsTest { get; set; }

        public string SurveyId { get; set; }

        public string QuotaLevels { get; set; }

        public string SamplingPointId { get; set; }

        public string AddressId { get; set; }

        public IEnumerable<KeyValuePair<string, string>> AddressSampleData { get; set; }

        public string InterviewId { get; set; }

        /// <summary>
        /// Set only by StoreData, as a list copy. GetSampleRecord returns null until StoreData has
        /// run.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> _sampleRecord;

        public byte[] GetResumeData()
        {
            var pausedInterview = FindPausedInterview();

            // Returns an empty array, never null, when there is nothing to resume.
            return pausedInterview != null ? pausedInterview.ResumeData : new byte[] { };
        }

        public IEnumerable<KeyValuePair<string, string>> GetSampleRecord()
        {
            return _sampleRecord;
        }

        /// <summary>
        /// A stored paused result whose ResumeData is null or empty counts as not found. On a hit,
        /// its QuotaLevels replace this instance's QuotaLevels as a side effect, so later quota
        /// calls continue from the paused selection.
        /// </summary>
        private InterviewResult FindPausedInterview()
        {
            var result = _interviewResultsRepository.FindPausedInterview(SurveyId, SamplingPointId, AddressId);

            if(result != null)
            {
                if (result.ResumeData == null || result.ResumeData.Length == 0)
                    result = null;
            }

            if (result != null)
            {
                QuotaLevels = result.QuotaLevels;
            }

            return result;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public void StoreData(InterviewResult interviewResult, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            Ensure.ArgumentNotNull(interviewResult, "interviewResult");
            Ensure.ArgumentNotNull(sampleRecord, "sampleRecord");
            // ToList makes one copy, so the record yields the same pairs each time it is read
            // below.
            _sampleRecord = sampleRecord.ToList();
            var survey = FindSurvey();

            interviewResult.DomainId = CurrentUser.Current.DomainId;
            interviewResult.IsTest = IsTest;
            interviewResult.SamplingPointId = SamplingPointId;
            interviewResult.AddressId = AddressId;
            // A reason code of 29 makes the result intermediate. The same code keeps the contact
            // non-final, and intermediate results skip the address sample data update at the end.
            interviewResult.IsIntermediate = interviewResult.Reason == 29;
            // Starts from the QuotaLevels currently held on this instance and narrows them using
            // the sample record.
            interviewResult.QuotaLevels = DetectQuotaLevels(survey, _sampleRecord);

            // Contacts are only touched for non-test interviews on surveys whose type has the
            // contact-attempt feature.
            if (survey.SurveyType().HasFeatures(SurveyFeatures.CaptureContactAttempts) && !IsTest)
                    {
                var contact = _contactsRepository.GetLastContactForAddress(AddressId, SamplingPointId, SurveyId);
                // The location returned when tracking stops is stored as the contact's start
                // location.
                contact.StartContactLocation = _locationTracker.StopLocationTracking();
                // One UTC instant is taken, so all four end timestamps and their local strings
                // match exactly.
                var utcNow = DateTime.UtcNow;
                var localNow = utcNow.ToLocalTimeString();
                contact.EndInterviewDate = utcNow;
                contact.LocalEndInterviewDate = localNow;
                contact.EndContactDate = utcNow;
                contact.LocalEndContactDate = localNow;
                contact.ResponseCode = interviewResult.Reason;
                
                // The contact is final unless the response code is 29.
                contact.IsFinal = (interviewResult.Reason != 29);
                _contactsRepository.UpdateContact(contact);

                // The result's last contact date is the contact's start date, not the end date set
                // above.
                interviewResult.LastContactDate = contact.StartContactDate;
            }

            // Updates when a paused interview exists for this survey, sampling point and address,
            // or when a result with the same InterviewId is already stored. Otherwise it inserts.
            // The paused lookup may also overwrite QuotaLevels on this instance, but the result's
            // levels were already copied above.
            if (FindPausedInterview() != null || _interviewResultsRepository.FindResultByInterviewId(interviewResult.InterviewId) != null)
            {
                _interviewResultsRepository.UpdateResult(interviewResult);
            }
            else
            {
                _interviewResultsRepository.AddResult(interviewResult);
            }

            // Counts are updated only after the result has been saved.
            _surveyCountUpdate.UpdateSurveyCounts(interviewResult, survey, true);

            if (!string.IsNullOrEmpty(interviewResult.AddressId) && !interviewResult.IsIntermediate)
                UpdateAddressSampleData(interviewResult, sampleRecord);
        }

        /// <summary>
        /// For each named field in the address sample data, it looks for a record key with the same
        /// name, ignoring case, and copies that key's value. For example, field "Age" takes the
        /// value of key "age". Fields with no matching key keep their old value. If two keys match
        /// one name ignoring case, SingleOrDefault throws.
        /// </summary>
        private void UpdateAddressSampleData(InterviewResult interviewResult, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            var address = _addressesRepository.GetAddress(interviewResult.AddressId, interviewResult.SamplingPointId, interviewResult.SurveyId);

            if(address?.SampleData != null)
            {
                foreach (var sampleData in address.SampleData)
                {
                    var kvPair = sampleRecord.SingleOrDefault(sr => sr.Key.Equals(sampleData.Name, StringComparison.OrdinalIgnoreCase));

                    if (!kvPair.Equals(default(KeyValuePair<string, string>)))
                    {
                        sampleData.Value = kvPair.Value;
                    }
                }

                // The address is written back whenever it has sample data, even if no field
                // changed.
                _addressesRepository.UpdateAddress(address);
            }
            
        }

        public bool HasWorkPackage { get; set; }

        private Survey FindSurvey()
        {
            return _surveysRepository.FindSurvey(SurveyId);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        private string DetectQuotaLevels(Survey survey, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            // With no quota for the sampling point, the current QuotaLevels are returned
            // unchanged.
            var quotasAsJson = _quotaProvider.GetQuota(survey, SamplingPointId);

            if (string.IsNullOrEmpty(quotasAsJson))
            {
                return QuotaLevels;
            }

            // When quota exists, QuotaLevels must already hold JSON array text, because it is
            // parsed as the current selection before the processor filters it against the sample
            // record.
            return _interviewQuotaProcessor.DetermineValidSelectedLevels(JObject.Parse(quotasAsJson), JArray.Parse(QuotaLevels), sampleRecord);
        }

        /// <summary>
        /// Both arguments are ignored. The call only marks templates as loaded on the shared
        /// interview service state.
        /// </summary>
        public void InformTemplateUsed(string domainId, string templateName)
        {
            Unused.Parameter(domainId);
            Unused.Parameter(templateName);

            _interviewServiceState.TemplatesLoaded = true;
        }

        public IEnumerable<ErrorMessage> ErrorMessages { get; set; }

        public IEnumerable<Style> Styles { get; set; }

        /// <summary>
        /// Returning null from InitializeLifetimeService gives a remoting lease with no expiry, so
        /// the object stays alive while remote callers hold it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase")]
        public override object InitializeLifetimeService()
        {
            // This type should never time out.
            return null;
        }
    }
}
