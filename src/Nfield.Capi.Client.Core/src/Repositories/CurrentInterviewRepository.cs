/*
 * Holds the state of the interview in progress (survey, sampling point, address, interview id,
 * quota levels and test flag) and turns it into a stored interview result. Callers set the
 * properties, may then read resume data or the sample record, and call StoreData when the
 * interview ends; Clear resets the identifiers for the next interview. StoreData stamps the result
 * with the survey etag, domain, location and quota data, closes the last contact for address
 * surveys, attaches the sample and audit-log JSON, then adds or updates the result and updates
 * survey counts. The class derives from MarshalByRefObject and its lease never expires, so one
 * instance can be used across application domain boundaries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Nfield.Models;
using InterviewResult = TordeRia.Nfield.Models.InterviewResult;
using TordeRia.Utilities;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Nfield.Capi.Client.Core.Repositories
{
    [ExcludeFromCodeCoverage]
    [Binding(typeof(ICurrentInterviewRepository), Behavior = BindingBehavior.PerLifetime)]
    public class CurrentInterviewRepository : MarshalByRefObject, ICurrentInterviewRepository
    {
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewQuotaProcessor _interviewQuotaProcessor;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly IQuotaProvider _quotaProvider;
        private readonly IContactsRepository _contactsRepository;
        private readonly ISurveyLocationCapture _surveyLocationCapture;
        private readonly IAddressesRepository _addressesRepository;
        private readonly ISurveyCountUpdate _surveyCountUpdate;
        private readonly IResponseCodeManager _responseCodeManager;
        private readonly ISurveyAuditLogsRepository _surveyAuditLogsRepository;
        private readonly IJsonConverter _jsonConverter;
        private readonly ICurrentUser _currentUser;
        private readonly ILogger _log;
        /// <summary>
        /// Copy of the sample record last passed to StoreData and returned by GetSampleRecord; it
        /// is null until StoreData runs, and Clear does not reset it.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> _sampleRecord;

        public CurrentInterviewRepository(
            ISurveysRepository surveysRepository,
            IInterviewQuotaProcessor interviewQuotaProcessor,
            IInterviewResultsRepository interviewResultsRepository,
            ISurveyParaDataRepository surveyParaDataRepository,
            IQuotaProvider quotaProvider,
            IContactsRepository contactsRepository,
            ISurveyLocationCapture surveyLocationCapture,
            IAddressesRepository addressesRepository,
            ISurveyCountUpdate surveyCountUpdate,
            IResponseCodeManager responseCodeManager,
            ISurveyAuditLogsRepository surveyAuditLogsRepository,
            IJsonConverter jsonConverter,
            ICurrentUser currentUser,
            ILogger log)
        {
            // Every dependency must be non-null, or construction fails before any field is
            // assigned.
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(interviewQuotaProcessor, "interviewQuotaProcessor");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");
            Ensure.ArgumentNotNull(surveyParaDataRepository, "surveyParaDataRepository");
            Ensure.ArgumentNotNull(quotaProvider, "quotaProvider");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(surveyLocationCapture, "surveyLocationCapture");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");
            Ensure.ArgumentNotNull(surveyCountUpdate, "surveyCountUpdate");
            Ensure.ArgumentNotNull(responseCodeManager, "responseCodeManager");
            Ensure.ArgumentNotNull(surveyAuditLogsRepository, "surveyAuditLogsRepository");
            Ensure.ArgumentNotNull(jsonConverter, "jsonConverter");
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(log, nameof(log));

            _surveysRepository = surveysRepository;
            _interviewQuotaProcessor = interviewQuotaProcessor;
            _interviewResultsRepository = interviewResultsRepository;
            _quotaProvider = quotaProvider;
            _contactsRepository = contactsRepository;
            _surveyLocationCapture = surveyLocationCapture;
            _addressesRepository = addressesRepository;
            _surveyCountUpdate = surveyCountUpdate;
            _responseCodeManager = responseCodeManager;
            _surveyAuditLogsRepository = surveyAuditLogsRepository;
            _jsonConverter = jsonConverter;
            _currentUser = currentUser;
            // Log entries from this class carry the concrete type as their source context.
            _log = log.ForContext(GetType());
        }

        /// <summary>
        /// Resets only the identifiers and flags; AddressSampleData, ErrorMessages, Styles and the
        /// stored sample record keep their values.
        /// </summary>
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
        /// Recomputes the quota levels for the given sample record and keeps them in QuotaLevels,
        /// then returns the tree produced by IncrementSuccessfulCount with those levels marked.
        /// SurveyId and SamplingPointId must already be set.
        /// </summary>
        public string GetPendingQuotaTree(IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            var survey = FindSurvey();
            QuotaLevels = DetectQuotaLevels(survey, sampleRecord);
            return _surveyCountUpdate.IncrementSuccessfulCount(survey, SamplingPointId, QuotaLevels, markLevels: true);
        }

        /// <summary>
        /// Computed on every read: the survey and its quota are looked up again each time. It is
        /// empty when either QuotaLevels or the sampling point's quota is null or empty; otherwise
        /// the quota is parsed as a JSON object and the levels as a JSON array for the processor.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> QuotaVariables
        {
            get
            {
                var survey = FindSurvey();
                var quota = _quotaProvider.GetQuota(survey, SamplingPointId);

                if (string.IsNullOrEmpty(QuotaLevels) || string.IsNullOrEmpty(quota))
                {
                    return Enumerable.Empty<KeyValuePair<string, string>>();
                }

                var quotaTree = JObject.Parse(quota);
                var levels = JArray.Parse(QuotaLevels);
                return _interviewQuotaProcessor.ExtractVariables(quotaTree, levels);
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
        /// Returns an empty array, never null, when there is no paused interview with resume data.
        /// As a side effect, a found interview also overwrites QuotaLevels.
        /// </summary>
        public byte[] GetResumeData()
        {
            var result = FindPausedInterview();
            return result != null ? result.ResumeData : Array.Empty<byte>();
        }

        public IEnumerable<KeyValuePair<string, string>> GetSampleRecord()
        {
            return _sampleRecord;
        }

        /// <summary>
        /// Looks the paused interview up by the current SurveyId, SamplingPointId and AddressId. A
        /// result whose resume data is null or zero-length is treated as if none was found.
        /// </summary>
        private InterviewResult FindPausedInterview()
        {
            var result = _interviewResultsRepository.FindPausedInterview(SurveyId, SamplingPointId, AddressId);
            
            if (result != null)
            {
                if (result.ResumeData == null || result.ResumeData.Length == 0)
                {
                    result = null;
                }
            }

            if (result != null)
            {
                // set the quota levels of this instance if we are resuming an interview.
                // This is important because quota information will be reevaluated but the result
                // will not change, so the server interview result ends up with no quota processed.
                QuotaLevels = result.QuotaLevels;
            }

            return result;
        }

        /// <summary>
        /// The order of steps matters: the result is stamped, quota and contact data are written,
        /// the sample and audit log are attached, and only then is the result saved and the counts
        /// updated.
        /// </summary>
        public void StoreData(InterviewResult interviewResult, IEnumerable<KeyValuePair<string, string>> sampleRecord, string lastRuntimeId)
        {
            Ensure.ArgumentNotNull(interviewResult, nameof(interviewResult));
            Ensure.ArgumentNotNull(sampleRecord, nameof(sampleRecord));

            // ToList takes a snapshot, so GetSampleRecord later returns a fixed list even if the
            // caller passed a lazily evaluated sequence.
            _sampleRecord = sampleRecord.ToList();

            var surveyData = FindSurvey();

            // SingleOrDefault throws if the survey has more than one setting with this name.
            var etagSetting =
                surveyData.Settings.SingleOrDefault(s => s.Setting == SurveySettingDefinition.SurveyPackageLiveETagSetting.Name);

            // A setting value "42" gives 42, and a missing setting gives null. A non-numeric value
            // makes Convert.ToInt64 throw a FormatException.
            interviewResult.SurveyETag = etagSetting == null ? (long?)null : Convert.ToInt64(etagSetting.Value, CultureInfo.InvariantCulture);
            interviewResult.DomainId = _currentUser.DomainId;
            interviewResult.IsTest = IsTest;
            interviewResult.SamplingPointId = SamplingPointId;
            interviewResult.AddressId = AddressId;

            // Because || short-circuits, appointmentCode stays false when Reason is 29 and the
            // response-code manager is not called. Traced: Reason 29 gives IsIntermediate true and
            // appointmentCode false, so no pause audit entry is written; a reason that allows an
            // appointment sets both to true.
            var appointmentCode = false;
            interviewResult.IsIntermediate = interviewResult.Reason == 29
                                             ||
                                             (appointmentCode = _responseCodeManager.ResponseCodeAllowsAppointment(surveyData.SurveyId, interviewResult.Reason));

            // Quota levels are derived from the snapshot taken above. OriginalQuota keeps the tree
            // returned by IncrementSuccessfulCount.
            interviewResult.QuotaLevels = DetectQuotaLevels(surveyData, _sampleRecord);
            interviewResult.OriginalQuota = _surveyCountUpdate.IncrementSuccessfulCount(
                surveyData, SamplingPointId, interviewResult.QuotaLevels, markLevels: true);

            // Only address surveys outside test mode close the last contact. The same UTC instant
            // and its local string are used for both the interview end and the contact end.
            if (surveyData.SurveyType.HasFeatures(SurveyFeatures.Addresses) && !IsTest)
            {
                var lastContact = _contactsRepository.GetLastContactForAddress(AddressId, SamplingPointId, SurveyId);

                lastContact.StartContactLocation = _surveyLocationCapture.StopLocationCapture(SurveyId);

                var now = DateTime.UtcNow;
                var localNow = now.ToLocalTimeString();
                lastContact.EndInterviewDate = now;
                lastContact.LocalEndInterviewDate = localNow;
                lastContact.EndContactDate = now;
                lastContact.LocalEndContactDate = localNow;
                lastContact.ResponseCode = interviewResult.Reason;
                // The contact is final exactly when the result is not intermediate.
                lastContact.IsFinal = !interviewResult.IsIntermediate;

                _contactsRepository.UpdateContact(lastContact);

                interviewResult.LastContactDate = lastContact.StartContactDate;
            }

            // The serialized sample comes from GetInterviewSampleRecord, which reads
            // AddressSampleData and QuotaVariables rather than the sampleRecord argument.
            interviewResult.OriginalSample = JsonConvert.SerializeObject(GetInterviewSampleRecord());

            // An existing result decides between UpdateResult and AddResult. The paused lookup is
            // tried first and may also overwrite the QuotaLevels property.
            var existentResult = FindPausedInterview();

            if (existentResult == null)
            {
                // Result might be null anyway because it's an interview accessed via external link
                existentResult = _interviewResultsRepository.FindResultByInterviewId(interviewResult.InterviewId);
            }

            // The pause entry is stored before UpdateInterviewResultAuditLogs runs, so it appears
            // in the serialized audit log of this result.
            if (interviewResult.IsIntermediate && appointmentCode)
            {
                var auditLog = new SurveyAuditLog(SurveyId, interviewResult.InterviewId)
                {
                    QuestionId = lastRuntimeId,
                    QuestionType = string.Empty,
                    ElapsedTime = 0,
                    NavigationAction = InterviewButton.Pause.ToString()
                };

                _surveyAuditLogsRepository.StoreSurveyAuditLog(auditLog);
            }

            // AuditLog has to be set before the result is added or updated, or the saved row would
            // lack it.
            UpdateInterviewResultAuditLogs(interviewResult);

            if (existentResult != null)
            {
                _interviewResultsRepository.UpdateResult(interviewResult);
            }
            else
            {
                _interviewResultsRepository.AddResult(interviewResult);
            }

            // Counts are updated only after the result has been persisted.
            _surveyCountUpdate.UpdateSurveyCounts(interviewResult, surveyData, isIncrement: true);

            // Address sample data is written back only for final results that have an address. It
            // uses the sampleRecord argument as passed in.
            if (!string.IsNullOrEmpty(interviewResult.AddressId) && !interviewResult.IsIntermediate)
            {
                UpdateAddressSampleData(interviewResult, sampleRecord);
            }
        }

        /// <summary>
        /// For each sample field on the address, copies the value of the sample-record entry whose
        /// key matches the field name case-insensitively; fields without a match keep their old
        /// value. SingleOrDefault throws if two keys differ only in case.
        /// </summary>
        private void UpdateAddressSampleData(InterviewResult interviewResult, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            var address = _addressesRepository.GetAddress(interviewResult.AddressId, interviewResult.SamplingPointId, interviewResult
                .SurveyId);

            if (address?.SampleData != null)
            {
                foreach (var sampleData in address.SampleData)
                {
                    var samplePair = sampleRecord.SingleOrDefault(sr => sr.Key.Equals(sampleData.Name, StringComparison.OrdinalIgnoreCase));
                    // A matched pair always has a non-null key, since Equals was called on it, so
                    // comparing with the default pair (null key) reliably separates a match from
                    // no match.
                    if (!samplePair.Equals(default(KeyValuePair<string, string>)))
                    {
                        sampleData.Value = samplePair.Value;
                    }
                }

                // The address is saved only when it exists and has sample data; otherwise nothing
                // is written.
                _addressesRepository.UpdateAddress(address);
            }
        }

        /// <summary>
        /// Builds a JSON array with one object per stored audit log for this survey and interview,
        /// using camelCase property names. questionVariable is included only when it is non-empty.
        /// </summary>
        private void UpdateInterviewResultAuditLogs(InterviewResult interviewResult)
        {
            var auditLogs = new JArray();

            foreach (var log in _surveyAuditLogsRepository.GetSurveyAuditLogs(interviewResult.SurveyId, interviewResult.InterviewId))
            {
                var logObject = new JObject
                {
                    ["questionId"] = log.QuestionId,
                    ["questionType"] = log.QuestionType,
                    ["sequentialOrder"] = log.SequentialOrder,
                    ["elapsedTime"] = log.ElapsedTime,
                    ["navigationAction"] = log.NavigationAction,
                    ["actionDateTime"] = log.ActionDateTime
                };

                if (!string.IsNullOrEmpty(log.QuestionVariable))
                {
                    logObject["questionVariable"] = log.QuestionVariable;
                }

                auditLogs.Add(logObject);
            }

            interviewResult.AuditLog = _jsonConverter.SerializeObject(auditLogs);
        }

        public bool HasWorkPackage { get; set; }

        private Survey FindSurvey()
        {
            return _surveysRepository.FindSurvey(SurveyId);
        }

        /// <summary>
        /// When the sampling point has no quota, the current QuotaLevels are returned unchanged.
        /// Otherwise the processor picks the valid levels from the quota tree, the current levels
        /// and the sample record.
        /// </summary>
        private string DetectQuotaLevels(Survey survey, IEnumerable<KeyValuePair<string, string>> sampleRecord)
        {
            var quota = _quotaProvider.GetQuota(survey, SamplingPointId);
            return string.IsNullOrEmpty(quota)
                ? QuotaLevels
                : _interviewQuotaProcessor.DetermineValidSelectedLevels(
                    JObject.Parse(quota),
                    JArray.Parse(QuotaLevels),
                    sampleRecord);
        }

        public void InformTemplateUsed(string domainId, string templateName)
        {
            Unused.Parameter(domainId);
            Unused.Parameter(templateName);
        }

        public IEnumerable<ErrorMessage> ErrorMessages { get; set; }

        public IEnumerable<Style> Styles { get; set; }

        /// <summary>
        /// Keys are compared case-insensitively, and later writes win: first the test entry, then
        /// address sample data, then quota variables. For example, address "Region"="N" followed by
        /// quota variable "region"="S" leaves "S" under the first key's spelling.
        /// </summary>
        public Dictionary<string, string> GetInterviewSampleRecord()
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Whenever we're on test mode, we must ignore the TTAvailabilityCode.
            // If we get a result from the server, it would come with errors.
            if (IsTest)
            {
                result["TTAvailabilityCode"] = "10"; // TesThandlingonlyAvailabilityCode
            }

            if (AddressSampleData != null)
            {
                foreach (var sampleData in AddressSampleData)
                {
                    _log.WithCustomProperty("AddressSampleDataKey", sampleData.Key)
                        .WithCustomProperty("AddressSampleDataValue", sampleData.Value)
                        .Debug("Adding the sample variable");

                    result[sampleData.Key] = sampleData.Value;
                }
            }

            // Each read of QuotaVariables queries the survey and quota again, and the property is
            // read twice here.
            if (QuotaVariables != null)
            {
                foreach (var quotaVariable in QuotaVariables)
                {
                    _log.WithCustomProperty("QuotaVariableKey", quotaVariable.Key)
                        .WithCustomProperty("QuotaVariableValue", quotaVariable.Value)
                        .Debug("Adding the quota variable");

                    result[quotaVariable.Key] = quotaVariable.Value;
                }
            }

            return result;
        }

        public override object InitializeLifetimeService()
        {
            // This makes sure the instance does not expire when accessed remotely (TTHandling, for instance)
            return null;
        }

    }
}
