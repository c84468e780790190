/*
 * Runs one interview session and turns each button press (start, next, back, clear, pause, stop)
 * into an InterviewResult. Every button handler goes through
 * MaintainStandardBookKeepingAndHandleAsync. That method first replays a result left by a resume,
 * then catches requests whose history order is not the current screen, then rejects buttons the
 * survey marks unavailable, and only then runs the button's own work. Services come lazily from
 * the shared execution context and are cached in fields, and the constructor registers this object
 * on that context. CreateResultAsync builds every result: it stamps the history order and advances
 * LastActivity, and when there is no screen it fixes the end reason, relocation URL and CAPI
 * storage. InitializeAsync must run before answers are handled, because it prepares position,
 * audit stopwatch, sample record and record header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.DataMap;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using Nfield.DataMap;
using Nfield.DataMap.EngineDataMap;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// One object fills the interview, state-provider, restorer and state-key roles; StateKey
    /// returns this same instance, so storage reads keys and state from the object it restores.
    /// </summary>
    [Binding(typeof(IInterview))]
    internal class Interview  : IInterview, IExtensibleObject<IInterview>, IInterviewContext, IInterviewStateProvider, IInterviewStateRestorer, IInterviewStateKey
    {
        private readonly IResumeDataFactory _resumeDataFactory;
        /// <summary>
        /// Cached service references; each stays null until its property below first fetches it
        /// from the execution context.
        /// </summary>
        private IInterviewQuestionData _interviewQuestionData;
        private readonly IExecutionContext _context;
        private readonly ILogger _log;
        private readonly IPerformanceMeter _performanceMeter;
        private IAnswerHistory _answerHistory;
        private IExecutingBlockContainer _executingBlockContainer;
        private IInterviewDataConstraintValidator _interviewDataConstraintValidator;
        private IVariableValuesHelper _variableValuesHelper;
        private IPosition _position;
        private IInterviewSampleRecord _interviewSampleRecord;
        private IScreenRenderer _screenRenderer;
        private IInterviewAnswerDataStorage _interviewAnswerDataStorage;
        private IInterviewRespondentData _respondentData;
        private IInterviewAuditLogService _interviewAuditLogService;
        private IInterviewResumeState _interviewResumeState;
        private IDataMapRenderer _dataMapRenderer;
        private IStratificationExtension _stratificationExtension;
        /// <summary>
        /// Result of the last handled button; SynchronizeHistoryAsync hands it back when a
        /// request's history order is not the current screen.
        /// </summary>
        private InterviewResult _lastResult;
        /// <summary>
        /// Nonzero only while RestoreAsync or IsResumeDataAvailableAsync runs; SurveyETag returns
        /// it during that span, and both methods reset it to 0 in finally.
        /// </summary>
        private long _resumeFromETag;
        /// <summary>
        /// Screen carried by an InterviewResumeException; the next handled button returns it once
        /// through ResultFromResumeAsync.
        /// </summary>
        private Screen _screenFromResumer;
        /// <summary>
        /// Set when the resumer throws without a screen; RenderCurrentScreenAsync then skips
        /// rendering, and ResultFromResumeAsync returns a completed result for every later button
        /// because nothing here clears it.
        /// </summary>
        private bool _resumeCompletedInterview;
        /// <summary>
        /// Para data built up by AddOrUpdateParaData; the ParaData property hands out a deep clone
        /// with stratification data merged in, so this object itself is not changed by readers.
        /// </summary>
        private JObject _paraData;

        /// <summary>
        /// Raised from HandleAnswerAsync after valid answers are stored; exceptions from handlers
        /// are logged and not rethrown.
        /// </summary>
        public event EventHandler<QuestionAnsweredEventArgs> QuestionAnsweredEventHandler;

        /// <summary>
        /// Logger, context, resume factory and performance meter are required; extensions may be
        /// null.
        /// </summary>
        public Interview(ILogger logger, IExecutionContext context, IResumeDataFactory resumeDataFactory, IEnumerable<IExtension<IInterview>> extensions, IPerformanceMeter performanceMeter)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(context, "context");
            Ensure.ArgumentNotNull(resumeDataFactory, "resumeDataFactory");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");

            _log = logger.ForContext(GetType());
            _context = context;
            // Links the context back to this interview before any lazy service property resolves
            // from it.
            context.Interview = this;
            _performanceMeter = performanceMeter;
            _resumeDataFactory = resumeDataFactory;
            // The collection is created with this interview as owner before the resolved
            // extensions are added to it.
            Extensions = new Helpers.ExtensionCollection<IInterview>(this);
            RegisterResolvedExtensions(extensions);
        }

        /// <summary>
        /// A null sequence is accepted and adds nothing.
        /// </summary>
        private void RegisterResolvedExtensions(IEnumerable<IExtension<IInterview>> extensions)
        {
            if (extensions == null)
            {
                return;
            }

            foreach (var extension in extensions)
            {
                Extensions.Add(extension);
            }
        }

        /// <summary>
        /// Resolved from the context on first read and cached in its field; the properties below
        /// follow the same pattern.
        /// </summary>
        private IAnswerHistory AnswerHistory
        {
            get { return _answerHistory ?? (_answerHistory = _context.GetExtension<IAnswerHistory>()); }
        }

        private IExecutingBlockContainer ExecutingBlockContainer
        {
            get { return _executingBlockContainer ?? (_executingBlockContainer = _context.GetExtension<IExecutingBlockContainer>()); }
        }

        private IInterviewAnswerDataStorage InterviewAnswerDataStorage
        {
            get { return _interviewAnswerDataStorage ?? (_interviewAnswerDataStorage = _context.GetExtension<IInterviewAnswerDataStorage>()); }
        }

        internal IInterviewAuditLogService InterviewAuditLogService
        {
            get { return _interviewAuditLogService ?? (_interviewAuditLogService = _context.GetExtension<IInterviewAuditLogService>()); }
        }

        private IInterviewDataConstraintValidator InterviewDataConstraintValidator
        {
            get { return _interviewDataConstraintValidator ?? (_interviewDataConstraintValidator = _context.GetExtension<IInterviewDataConstraintValidator>()); }
        }

        private IVariableValuesHelper VariableValuesHelper
        {
            get { return _variableValuesHelper ?? (_variableValuesHelper = _context.GetExtension<IVariableValuesHelper>()); }
        }

        private IPosition Position
        {
            get { return _position ?? (_position = _context.GetExtension<IPosition>()); }
        }

        private IInterviewSampleRecord InterviewSampleRecord
        {
            get { return _interviewSampleRecord ?? (_interviewSampleRecord = _context.GetExtension<IInterviewSampleRecord>()); }
        }

        private IInterviewRespondentData RespondentData
        {
            get { return _respondentData ?? (_respondentData = _context.GetExtension<IInterviewRespondentData>()); }
        }

        private IInterviewQuestionData InterviewQuestionData
        {
            get { return _interviewQuestionData ?? (_interviewQuestionData = _context.GetExtension<IInterviewQuestionData>()); }
        }

        private IScreenRenderer ScreenRenderer
        {
            get { return _screenRenderer ?? (_screenRenderer = _context.GetExtension<IScreenRenderer>()); }
        }

        /// <summary>
        /// Unlike the other service properties, this one is fetched from the context on every read
        /// and not cached.
        /// </summary>
        private INavigationHistory NavigationHistory
        {
            get { return _context.GetExtension<INavigationHistory>(); }
        }

        private IInterviewResumeState InterviewResumeState
        {
            get { return _interviewResumeState ?? (_interviewResumeState = _context.GetExtension<IInterviewResumeState>()); }
        }

        private IDataMapRenderer DataMapRenderer
        {
            get { return _dataMapRenderer ?? (_dataMapRenderer = _context.GetExtension<IDataMapRenderer>()); }
        }

        private IStratificationExtension Stratification
        {
            get { return _stratificationExtension ?? (_stratificationExtension = _context.GetExtension<IStratificationExtension>()); }
        }

        /// <summary>
        /// Null when the survey, the questionnaire or its first child is missing, or when the first
        /// child is not a header block.
        /// </summary>
        private IHeaderBlock HeaderBlock
        {
            get { return Survey?.Questionnaire?.FirstChild as IHeaderBlock; }
        }

        /// <summary>
        /// Empty string when there is no header block; passed with every audit log entry.
        /// </summary>
        private string ParserVersion
        {
            get { return HeaderBlock?.ParserVersion ?? string.Empty; }
        }

        /// <summary>
        /// Resets start time and stopwatch, then prepares position, audit stopwatch, the CAPI
        /// sample record, the record header, the forced URL language, the is-test variable and
        /// respondent variables, in that order.
        /// </summary>
        public async Task InitializeAsync(CancellationToken cancellationToken)
        {
            _context.InterviewStartTime = DateTime.UtcNow;
            _context.Stopwatch3 = 0;
            await Position.InitializeAsync(cancellationToken);
            InterviewAuditLogService.InitializeStopWatch();
            // Only CAPI interviews load a sample record here and seed its variables with the URL
            // language.
            if (_context.Survey.Channel == InterviewChannel.Capi)
            {
                await InterviewSampleRecord.InitializeAsync(cancellationToken);
                InterviewSampleRecord.InitializeVariables(UrlLanguage);
            }

            // The record's header items (interview number, start time, duration, screen count)
            // must exist before answers are stored.
            InterviewQuestionData.InitializeHeader();

            // Does nothing when UrlLanguage is null or empty.
            ForceLanguage(UrlLanguage);
            InitializePredefinedVariables();
            RespondentData.InitializeVariables(false);
        }

        public async Task<InterviewResult> RenderCurrentScreenAsync(CancellationToken cancellationToken)
        {
            // Drops any screen held from a resume, so a later button does not replay it after this
            // fresh render.
            _screenFromResumer = null;
            // An interview a resume found already completed gets a null screen, which
            // CreateResultAsync turns into a Completed result.
            Screen screen = _resumeCompletedInterview ? null : await ScreenRenderer.RenderScreenFromCurrentAsync(true, cancellationToken);
            InterviewResult result = await CreateResultAsync(screen, null, cancellationToken);
            return result;
        }

        async Task IInterviewStateRestorer.RestoreAsync(IResumeData resumeData, CancellationToken cancellationToken)
        {
            try
            {
                // Initialization runs first, so the resumer replays onto a freshly prepared record
                // and position.
                await InitializeAsync(cancellationToken);
                var resumer = _context.GetExtension<IInterviewResumer>();
                await resumer.ResumeAsync(resumeData, cancellationToken);
                // Reached only when the resumer finishes without an InterviewResumeException; on
                // that exception Strategy keeps its earlier value.
                Strategy = InterviewRestoreStrategy.FromResumeData;
            }
            catch (InterviewResumeException ire)
            {
                // The exception ends the replay: its screen is kept for the next button, and a
                // null screen marks the interview as already completed.
                _screenFromResumer = ire.Screen;
                _resumeCompletedInterview = ire.Screen == null;
            }
        }

        void IInterviewStateRestorer.Restore(IStateProvider stateProvider)
        {
            // Only stores the provider on the context; state is read later by services that use
            // it.
            _context.StateProvider = stateProvider;
            Strategy = InterviewRestoreStrategy.FromState;
        }

        public IInterviewStateKey StateKey
        {
            get { return this; }
        }

        public InterviewRestoreStrategy Strategy { get; private set; }

        public string InterviewId
        {
            get { return _context.InterviewId; }
            set { _context.SetInterviewId(value); }
        }

        public string LastRuntimeId
        {
            get { return _context.LastRuntimeId; }
        }

        public string DiagnosticsId
        {
            get { return _context.DiagnosticsId; }
            set { _context.DiagnosticsId = value; }
        }

        public string InterviewerId
        {
            get { return _context.InterviewerId; }
            set { _context.InterviewerId = value; }
        }

        public string DomainId { get; set; }

        public ISurvey Survey
        {
            get { return _context.Survey; }
            set { _context.Survey = value; }
        }

        public string SurveyId
        {
            get { return Survey.Id; }
        }

        public string Etag
        {
            get { return Survey.ETag.ToString(CultureInfo.InvariantCulture); }
        }

        public string QuotaVersion
        {
            get { return Survey.QuotaVersion; }
        }

        public long SurveyETag
        {
            get
            {
                // Example: while RestoreAsync runs with resumeFromETag 42 this returns 42, and
                // once the finally resets it the survey's own ETag is back; an override of 0
                // counts as none.
                if (_resumeFromETag != 0)
                {
                    return _resumeFromETag;
                }

                return Survey.ETag;
            }
        }

        public SurveyLinkType InterviewType
        {
            get { return _context.InterviewType; }
            set { _context.InterviewType = value; }
        }

        public DateTime LastActivity
        {
            set { _context.LastActivity = value; }
            get { return _context.LastActivity; }
        }

        public string RespondentKey => _context.RespondentKey;

        public void SetRespondentKey(string respondentKey)
        {
            _context.SetRespondentKey(respondentKey);
        }

        public string UrlLanguage { get; set; }

        /// <summary>
        /// Replaces the handed-over respondent data in the context's state; the context's state
        /// provider must already be set, as Restore does.
        /// </summary>
        public void FillHandedOverRespondentData(IDictionary<string, string[]> respondentData)
        {
            _context.StateProvider
                .GetState<InterviewHandedOverRespondentDataState>()
                .RespondentData = respondentData;
        }

        /// <summary>
        /// Fills respondent data; variables are initialized from it only when updateVariables is
        /// true.
        /// </summary>
        public void FillRespondentData(IDictionary<string, string[]> respondentData, bool updateVariables)
        {
            RespondentData.FillData(respondentData);
            if (updateVariables)
            {
                RespondentData.InitializeVariables(respondentData, false);
            }
        }

        public void ForceLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return;
            }

            VariableValuesHelper.ForceCurrentLanguage(language);
        }

        /// <summary>
        /// Start handles the posted answers like a continue: they are validated, stored and the
        /// engine moves forward. Unlike HandleOkAsync, it writes no audit entry and renders no end
        /// page.
        /// </summary>
        public async Task<InterviewResult> HandleStartAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            _context.InterviewStartTime = DateTime.UtcNow;
            _context.CurrentPageType = CurrentPageType.Questionnaire;
            // The record's start time is stored before the bookkeeping chain runs, so it is set
            // even when a resume or stale-request result is returned instead.
            InterviewQuestionData.StoreInterviewStartTime();

            using (new StartEndLogger(_log, InterviewId, "HandleStart"))
            {
                var result = await MaintainStandardBookKeepingAndHandleAsync(interviewData, ButtonDefinition.Start, () => HandleContinueButtonAsync(interviewData, ButtonDefinition.Start, cancellationToken), cancellationToken);
                return result;
            }
        }

        public async Task<InterviewResult> HandleOkAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            using (new StartEndLogger(_log, InterviewId, "HandleOk"))
            {
                var result = await MaintainStandardBookKeepingAndHandleAsync(interviewData, ButtonDefinition.Next, async () =>
                {
                    // Posted answers are made available before the audit entry, because
                    // StoreAuditLogEntryAsync validates them to decide whether to log Next.
                    var respondentAnswers = _context.GetExtension<IRespondentAnswers>();
                    respondentAnswers.Answers = interviewData.Answers;
                    await StoreAuditLogEntryAsync(InterviewButton.Next, cancellationToken);
                    // Renders from the current position before handling; the returned screen is
                    // not used.
                    await ScreenRenderer.RenderScreenFromCurrentAsync(false, cancellationToken);
                    var interviewResult = await HandleContinueButtonAsync(interviewData, ButtonDefinition.Next, cancellationToken);

                    // When the move forward ends the interview, the end page for the end reason
                    // replaces the result's screen.
                    if (interviewResult.Status.InterviewFinished)
                    {
                        Screen endpage = await ScreenRenderer.RenderEndpageAsync(interviewResult.Status.EndReason, cancellationToken);
                        interviewResult.Screen = endpage;
                    }

                    return interviewResult;
                }, cancellationToken);
                return result;
            }
        }

        public async Task<InterviewResult> HandleBackAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            using (new StartEndLogger(_log, InterviewId, "HandleBack"))
            {
                var result = await MaintainStandardBookKeepingAndHandleAsync(interviewData, ButtonDefinition.Back, async () =>
                {
                    // The Back entry is written before the move, so it records the question the
                    // respondent left.
                    await StoreAuditLogEntryAsync(InterviewButton.Back, cancellationToken);
                    var interviewResult = await HandleBackButtonAsync(cancellationToken);
                    return interviewResult;
                }, cancellationToken);
                return result;
            }
        }

        /// <summary>
        /// Writes a TimedOut audit entry for the last runtime id without rendering or changing the
        /// end reason; the action text is the enum member's name.
        /// </summary>
        public async Task HandleTimeoutAsync(CancellationToken cancellationToken)
        {
            var lastQuestion = new LastAuditLogQuestion
            {
                LastRuntimeId = _context.LastRuntimeId
            };

            // Enum.GetName gives the member name, not its number, so the audit action reads as the
            // code's name.
            string action = Enum.GetName(typeof(SystemResponseCode), SystemResponseCode.TimedOut);
            await InterviewAuditLogService.StoreAuditLogEntryAsync(InterviewId, action, ParserVersion, lastQuestion, cancellationToken);
        }

        /// <summary>
        /// Renders the current screen again with no answers stored and no audit entry written.
        /// </summary>
        public async Task<InterviewResult> HandleClearAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            using (new StartEndLogger(_log, InterviewId, "HandleClear"))
            {
                var screenRenderer = _context.GetExtension<IScreenRenderer>();
                var result = await MaintainStandardBookKeepingAndHandleAsync(interviewData, ButtonDefinition.Clear, async () =>
                {
                    var screen = await screenRenderer.RenderScreenFromCurrentAsync(true, cancellationToken);
                    return await CreateResultAsync(screen, ButtonDefinition.Clear, cancellationToken);
                }, cancellationToken);
                return result;
            }
        }

        public async Task<InterviewResult> HandlePauseAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            using (new StartEndLogger(_log, InterviewId, "HandlePause"))
            {
                // Pause writes an audit entry, sets the end reason to Interrupted and returns the
                // completed-path result. InterviewFinished stays false because Interrupted is a
                // continue code.
                var result = await MaintainStandardBookKeepingAndHandleAsync(interviewData, ButtonDefinition.Pause, async () =>
                {
                    await StoreAuditLogEntryAsync(InterviewButton.Pause, cancellationToken);
                    var interviewResult = await CreateResultAsync(SetPaused(), ButtonDefinition.Pause, cancellationToken);
                    return interviewResult;
                }, cancellationToken);
                return result;
            }
        }

        public async Task<InterviewResult> HandleStopAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            using (new StartEndLogger(_log, InterviewId, "HandleStop"))
            {
                // Stop sets StoppedByInterviewer and writes no audit entry; like Pause it skips
                // the history check.
                var result = await MaintainStandardBookKeepingAndHandleAsync(interviewData, ButtonDefinition.Close, () => CreateResultAsync(SetStopped(), ButtonDefinition.Close, cancellationToken), cancellationToken);
                return result;
            }
        }

        public async Task<InterviewResult> SaveBackupAndExitAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            // The full save happens before the stop, even if the stop then returns a resume or
            // cached result.
            await SaveAsync(cancellationToken);
            return await HandleStopAsync(interviewData, cancellationToken);
        }

        public async Task<InterviewResult> SaveResumableBackupAndExitAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            // Resume data is saved before the pause sets the end reason to Interrupted.
            await SaveResumeDataAsync(cancellationToken);
            return await HandlePauseAsync(interviewData, cancellationToken);
        }

        public InterviewResult EndWithReason(SystemResponseCode reason, string errorText)
        {
            // Error text wins and gives Error; otherwise a continue code gives Continue and any
            // other code gives Completed. Example: TimedOut with empty text gives Continue.
            var status = !string.IsNullOrEmpty(errorText) ? InterviewStatusCode.Error :
                IsContinue(reason) ? InterviewStatusCode.Continue : InterviewStatusCode.Completed;

            var ir = new InterviewResult
            {
                DomainId = DomainId,
                SurveyId = SurveyId,
                ETag = SurveyETag,
                Status = new InterviewStatus
                {
                    StatusCode = status,
                    StatusReason = errorText,
                    EndReason = (int)reason
                }
            };

            // The end reason is stored on the context as well, so IsActive, IsFinal and later
            // saved data reflect it.
            _context.InterviewEndReason = reason;
            // FillRelocation can overwrite StatusReason: EmergencyStop with error text still gives
            // Error, but with the reason text "Interview forcibly stopped".
            FillRelocation(reason, ir.Status);

            return ir;
        }

        public string CurrentLanguage
        {
            get { return VariableValuesHelper.CurrentLanguage; }
        }

        public bool IsTest
        {
            // Reading this property throws; test status comes from InterviewType through IsTest()
            // elsewhere in this class.
            get { throw new NotSupportedException(); }
        }

        public bool IsFinal
        {
            // A null from IsFinal() counts as final.
            get { return _context.InterviewEndReason.IsFinal() ?? true; }
        }

        public bool IsActive
        {
            get { return _context.InterviewEndReason == SystemResponseCode.Active; }
        }

        public void SetActive()
        {
            _context.InterviewEndReason = SystemResponseCode.Active;
        }

        /// <summary>
        /// Null when there is no para data and no stratification rejection reason; otherwise a deep
        /// copy with that reason merged in or removed.
        /// </summary>
        public JObject ParaData => UpdateStratificationParaData(_paraData?.DeepClone() as JObject);

        public string StartId { get; set; }

        public async Task SaveAsync(CancellationToken cancellationToken)
        {
            // Sample variable values are pushed into the record before storage saves this
            // interview.
            InterviewSampleRecord.UpdateSampleVariables();
            var interviewStorage = GetExtension<IInterviewExecutionStorage>();
            await interviewStorage.SaveAsync(this, cancellationToken);
        }

        public async Task SaveResumeDataAsync(CancellationToken cancellationToken)
        {
            var interviewStorage = GetExtension<IInterviewExecutionStorage>();
            await interviewStorage.SaveResumeDataAsync(this, cancellationToken);
        }

        public async Task<bool> RestoreAsync(InterviewRestoreStrategy restoreStrategy, InterviewRestorePurpose restorePurpose, long resumeFromETag, CancellationToken cancellationToken)
        {
            var changedToActive = false;
            // Set for the restore only, so storage reads this ETag through SurveyETag; the finally
            // clears it even when the restore throws.
            _resumeFromETag = resumeFromETag;
            try
            {
                var interviewStorage = GetExtension<IInterviewExecutionStorage>();
                await interviewStorage.RestoreAsync(this, restoreStrategy, cancellationToken);
                if (restoreStrategy == InterviewRestoreStrategy.FromResumeData)
                {
                    // After restoring from resume data, the serialized state is deleted on every
                    // channel, and the page type returns to the questionnaire.
                    await CleanupStateAsync(true, cancellationToken);
                    _context.CurrentPageType = CurrentPageType.Questionnaire;
                }

                if (restorePurpose == InterviewRestorePurpose.ContinueInterview)
                {
                    // we are continuing the interview
                    if (restoreStrategy == InterviewRestoreStrategy.FromState
                            ? (!IsActive && !IsFinal)
                            : _context.InterviewEndReason == SystemResponseCode.Unused)
                    {
                        changedToActive = true;
                        SetActive();
                    }
                }

                return changedToActive;
            }
            finally
            {
                _resumeFromETag = 0;
            }
        }

        public async Task CleanupStateAsync(bool always, CancellationToken cancellationToken)
        {
            // Serialized state is deleted for CAPI interviews, or for any channel when always is
            // true.
            if (_context.Survey.Channel == InterviewChannel.Capi || always)
            {
                var interviewStorage = GetExtension<IInterviewExecutionStorage>();
                await interviewStorage.DeleteAsyncForType(StateType.Serialized, cancellationToken);
            }
        }

        public async Task StoreDataOnlineAsync(CancellationToken cancellationToken)
        {
            // Gathers the interview data and hands it to the survey for online storage.
            var survey = _context.Survey;
            var interviewData = await GetInterviewDataAsync(cancellationToken);
            await survey.StoreDataOnlineAsync(interviewData, cancellationToken);
        }

        public async Task<StorableOnlineInterviewData> GetInterviewDataAsync(CancellationToken cancellationToken)
        {
            var interviewAnswerData = await InterviewAnswerDataStorage.GetInterviewAnswerDataAsync(cancellationToken);
            // InterviewEndTime is taken from LastActivity, which CreateResultAsync advances on
            // every result.
            var interviewData = new StorableOnlineInterviewData
            {
                InterviewStartTime = _context.InterviewStartTime,
                InterviewEndTime = _context.LastActivity,
                InterviewLastResumeTime = _context.LastResumeTime,
                InterviewId = InterviewId,
                InterviewNumber = InterviewSampleRecord.InterviewNumber,
                InterviewAnswerData = interviewAnswerData,
                ChangesToSampleRecord = InterviewSampleRecord.Record,
                QuotaLevels = InterviewSampleRecord.RecordWithExpandedMultiVariables,
                Reason = (int)_context.InterviewEndReason,
                ParaData = ParaData,
                ActiveSeconds = _context.InterviewDuration,
                AuditLogEntries = InterviewAuditLogService.AuditLogEntries,
            };
            return interviewData;
        }

        /// <summary>
        /// Merges the latest stratification rejection reason as a parsed JSON object, or removes
        /// the key when there is none. A null input with no reason stays null, and a null input
        /// with a reason becomes a new object holding only that key.
        /// </summary>
        private JObject UpdateStratificationParaData(JObject paraData)
        {
            var stratificationRejectionReason = Stratification.LastStratificationRejectionReason;
            var hasStratificationRejectionReason = !string.IsNullOrEmpty(stratificationRejectionReason);
            if (paraData == null && !hasStratificationRejectionReason)
            {
                return paraData;
            }

            paraData = paraData ?? new JObject();
            if (hasStratificationRejectionReason)
            {
                // Store as JSON sub element in ParaData
                paraData["StratificationRejectionReason"] = JObject.Parse(stratificationRejectionReason);
            }
            else
            {
                // Remove potential old value from ParaData
                paraData.Remove("StratificationRejectionReason");
            }

            return paraData;
        }

        public void AddOrUpdateParaData(string propertyName, JToken value)
        {
            // The object is created on first use; an existing property is overwritten and a new
            // one is added.
            _paraData = _paraData ?? new JObject();
            if (_paraData[propertyName] != null)
            {
                _paraData[propertyName] = value;
            }
            else
            {
                _paraData.Add(propertyName, value);
            }
        }

        public Task StoreDataCapiAsync(CancellationToken cancellationToken)
        {
            return InterviewAnswerDataStorage.StoreDataCapiAsync(this, cancellationToken);
        }

        public Task DeleteTempCapiInterviewDataAsync(CancellationToken cancellationToken)
        {
            return InterviewAnswerDataStorage.DeleteTempCapiInterviewDataAsync(cancellationToken);
        }

        public IExtensionCollection<IInterview> Extensions { get; }

        /// <summary>
        /// Searches this interview's own extension collection; GetContextExtension searches the
        /// execution context instead.
        /// </summary>
        public TExtension GetExtension<TExtension>()
        {
            return Extensions.Find<TExtension>();
        }

        public TExtension GetContextExtension<TExtension>()
        {
            return _context.GetExtension<TExtension>();
        }

        public async Task<bool> IsStateAvailableAsync(CancellationToken cancellationToken)
        {
            var interviewStorage = GetExtension<IInterviewExecutionStorage>();
            var exists = await interviewStorage.StateStorageExistsAsync(cancellationToken);
            return exists;
        }

        public async Task<bool> IsResumeDataAvailableAsync(long resumeFromETag, CancellationToken cancellationToken)
        {
            // Storage sees this ETag through SurveyETag during the check; the finally clears it
            // even when the check throws.
            _resumeFromETag = resumeFromETag;
            try
            {
                var interviewStorage = GetExtension<IInterviewExecutionStorage>();
                var exists = await interviewStorage.ResumeDataStorageExistsAsync(cancellationToken);
                return exists;
            }
            finally
            {
                _resumeFromETag = 0;
            }
        }

        public CurrentPageType CurrentPageType => _context.CurrentPageType;

        public IAsyncEnumerable<EngineVariable> RenderDataMapAsync(CancellationToken cancellationToken)
        {
            return DataMapRenderer.RenderDataMapAsync(cancellationToken);
        }

        IStateProvider IInterviewStateProvider.StateProvider => _context.StateProvider;

        IResumeData IInterviewStateProvider.ResumeData
        {
            get
            {
                // A new snapshot is built on every read from the context's current values and
                // provider histories. Future answers, audit entries and respondent data are
                // written into it by their own services.
                var state = _resumeDataFactory.CreateResumeData();
                state.InterviewStartTime = _context.InterviewStartTime;
                state.InterviewDuration = _context.InterviewDuration;
                state.LastRuntimeId = _context.LastRuntimeId;
                state.SurveyId = _context.Survey.Id;
                state.RespondentKey = _context.RespondentKey;
                state.InterviewType = _context.InterviewType;
                // Uses the stopwatch's current value, not the stored Stopwatch3 field that
                // InitializeAsync resets.
                state.Stopwatch3 = _context.Stopwatch3Current;
                var randomizer = _context.GetExtension<IRandomizer>();
                state.RandomNumbers = randomizer.AllRandomNumbers;
                var localDateProvider = _context.GetExtension<ILocalDateProvider>();
                state.LocalDates = localDateProvider.History.Select(i => i.DateTime);
                var stopwatch3Provider = _context.GetExtension<IStopwatch3Provider>();
                state.Stopwatch3History = stopwatch3Provider.History;
                var lfqListProvider = _context.GetExtension<ILfqListProvider>();
                state.LfqLists = lfqListProvider.History;
                var requestDataProvider = _context.GetExtension<IRequestProvider>();
                state.RequestData = requestDataProvider.History;
                var answerHistory = _context.GetExtension<IAnswerHistory>();
                answerHistory.SaveFutureAnswers(state);
                state.AuditLogEntries = InterviewAuditLogService.AuditLogEntries;
                var irespondentdata = _context.GetExtension<IInterviewRespondentData>();
                irespondentdata.SaveData(state);
                return state;
            }
        }

        /// <summary>
        /// InterviewPaused is true only for end reason Interrupted, which HandlePause sets.
        /// </summary>
        InterviewStateMetadata IInterviewStateProvider.Metadata => new InterviewStateMetadata
        {
            InterviewType = InterviewType,
            InterviewStartTime = _context.InterviewStartTime,
            InterviewPaused = _context.InterviewEndReason == SystemResponseCode.Interrupted
        };

        public bool IsResuming => InterviewResumeState.IsResuming;

        /// <summary>
        /// -1 when there is no current block.
        /// </summary>
        public int CurrentLineNumber => _context.CurrentBlock?.LineNumber ?? -1;

        private void HandleQuestionAnswered(IEnumerable<Answer> answers, DateTime questionStartTime, IBlock block)
        {
            try
            {
                // Subscriber exceptions are logged and swallowed, so a failing handler does not
                // stop the move forward that follows.
                QuestionAnsweredEventHandler?.Invoke(this, new QuestionAnsweredEventArgs(answers, questionStartTime, block));
            }
            catch(Exception ex)
            {
                _log.Error($"Error raising question answered event: {ex}");
            }
        }

        private async Task StoreAuditLogEntryAsync(InterviewButton interviewButton, CancellationToken cancellationToken)
        {
            // For Next, no entry is written when the posted answers fail validation, so only
            // accepted moves are logged.
            if (interviewButton != null && interviewButton.Equals(InterviewButton.Next) && !InterviewDataConstraintValidator.IsValid())
            {
                return;
            }

            var lastQuestion = GetLastQuestion();
            await InterviewAuditLogService.StoreAuditLogEntryAsync(InterviewId, interviewButton.ToAuditLogNavigationAction(), ParserVersion, lastQuestion, cancellationToken);
        }

        private LastAuditLogQuestion GetLastQuestion()
        {
            var lastQuestionBlock = GetLastQuestionBlock();
            var lastQuestion = new LastAuditLogQuestion
            {
                LastRuntimeId = LastRuntimeId,
                LastQuestionType = Position.Current.Block.BlockType.ToString(),
                QuestionVariable = lastQuestionBlock?.QuestionVariable
            };
            return lastQuestion;
        }

        private IQuestionBlock GetLastQuestionBlock()
        {
            // Question blocks under the current block are pushed in document order, so Pop returns
            // the last one, or null when there are none.
            var questionNodesStack = new Stack<IQuestionBlock>();
            CreateQuestionNodesStack(Position.Current.Block, questionNodesStack);

            if (!questionNodesStack.Any())
            {
                return null;
            }

            return questionNodesStack.Pop();
        }

        /// <summary>
        /// Depth-first walk: a question block is pushed and its children are not visited, while any
        /// other block recurses into each child in sibling order. Example: a block with children Q1
        /// and a group holding Q2 pushes Q1, then Q2.
        /// </summary>
        private static void CreateQuestionNodesStack(IBlock block, Stack<IQuestionBlock> stack)
        {
            var qNode = block as IQuestionBlock;
            if (qNode != null)
            {
                stack.Push(qNode);
                return;
            }

            var child = block.FirstChildElement;
            if (child != null)
            {
                CreateQuestionNodesStack(child, stack);
                while (child.NextSiblingElement != null)
                {
                    child = child.NextSiblingElement;
                    CreateQuestionNodesStack(child, stack);
                }
            }
        }

        /// <summary>
        /// Shared comparer for ActiveSampleRecord; it holds no state.
        /// </summary>
        private static readonly KeyValuePairComparer _keyValuePairComparer = new KeyValuePairComparer();

        /// <summary>
        /// Pairs are equal when their keys match ignoring case; values are not compared, so Union
        /// keeps the first pair for each key.
        /// </summary>
        private sealed class KeyValuePairComparer : IEqualityComparer<KeyValuePair<string, string>>
        {
            public bool Equals(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
            {
                return x.Key.Equals(y.Key, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(KeyValuePair<string, string> obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Key);
            }
        }

        private IEnumerable<KeyValuePair<string, string>> ActiveSampleRecord
        {
            // Sample data variables come first, so they win over record entries with the same key.
            // Example: (city, X) and (CITY, Y) yield only (city, X).
            get { return VariableValuesHelper.SampleDataVariables.Union(InterviewSampleRecord.Record, _keyValuePairComparer); }
        }

        private void FillRelocation(SystemResponseCode reason, InterviewStatus status)
        {
            // The relocation is looked up with the code as decimal text ("D" format). Timed-out
            // and emergency stops then replace the status reason.
            status.RelocationUrl = _context.Survey.Relocation(reason.ToString("D"), ActiveSampleRecord);
            switch (reason)
            {
                case SystemResponseCode.TimedOut:
                    status.StatusReason = "Interview timed out";
                    break;
                case SystemResponseCode.EmergencyStop:
                    status.StatusReason = "Interview forcibly stopped";
                    break;
            }
        }

        private async Task<InterviewResult> HandleBackButtonAsync(CancellationToken cancellationToken)
        {
            // Moving back and rendering are one renderer call; no answers are stored on Back.
            var screen = await ScreenRenderer.RenderScreenByMovingBackAsync(cancellationToken);
            return await CreateResultAsync(screen, ButtonDefinition.Back, cancellationToken);
        }

        private async Task<Screen> HandleAnswerAsync(InterviewData interviewData, CancellationToken cancellationToken)
        {
            // Invalid answers return the current screen built again before anything is stored or
            // the position moves. Valid answers go to question data and answer history and, for
            // CAPI, to temporary storage. Subscribers are then notified and the engine moves
            // forward.
            var screenBuilder = _context.GetExtension<IScreenBuilder>();
            var answers = _context.GetExtension<IRespondentAnswers>();
            answers.Answers = interviewData.Answers;
            try
            {
                if (!InterviewDataConstraintValidator.IsValid())
                {
                    return screenBuilder.Build();
                }

                var block = Position.Current.Block;
                // The runtime id of the current block labels the performance measurement and keys
                // the answer history for single questions.
                var lastRuntimeId = ExecutingBlockContainer.GetRuntimeId(block);
                await _performanceMeter.StartAsync(string.Format(CultureInfo.InvariantCulture, "Interview Store answers for question: {0}", lastRuntimeId), cancellationToken);

                // The current position's change history is stored into the record before the
                // answer history is updated.
                InterviewQuestionData.StoreAnswers(Position.Current.ChangeHistory);

                // A single question stores all answers under its runtime id; any other block
                // splits them per segment through StoreInAnswerHistory.
                if (block.BlockType == BlockType.Question)
                {
                    AnswerHistory.UpdateCurrent(interviewData, lastRuntimeId);
                }
                else
                {
                    StoreInAnswerHistory(interviewData);
                }


                if (_context.Survey.Channel == InterviewChannel.Capi)
                {
                    // Task.Run unwraps the returned task, so the temporary CAPI write is awaited
                    // before the move forward.
                    await Task.Run(() => this.InterviewAnswerDataStorage.StoreTempCapiInterviewDataAsync(this, cancellationToken), cancellationToken);
                }

                HandleQuestionAnswered(interviewData.Answers, this.LastActivity, block);
            }
            finally
            {
                // Cleared even on failure, so the posted answers are not seen by later validation.
                answers.Answers = null;
            }

            await _performanceMeter.HaltAsync(cancellationToken);
            // Rendering by moving forward runs only after the answers are stored.
            Screen currentScreen = await ScreenRenderer.RenderScreenByMovingForwardAsync(cancellationToken);
            return currentScreen;
        }

        private void StoreInAnswerHistory(InterviewData interviewData)
        {
            // Without a screen builder, nothing is written to the answer history.
            var screenBuilder = _context.GetExtension<IScreenBuilder>();
            if (screenBuilder == null)
            {
                return;
            }

            // Answers are grouped by the part of AnswerId before the first '-' or 'f'. Example:
            // 'q1-2' and 'q1f3' both land under key 'Q1'.
            var answerByParent = interviewData.Answers.Select(a => a.AnswerId.Split('-', 'f')[0]).Distinct()
                .ToDictionary(k => k.ToUpperInvariant(), k => new List<Answer>(), StringComparer.OrdinalIgnoreCase);
            foreach (var answer in interviewData.Answers)
            {
                // The lookup uses the original case; the dictionary's case-insensitive comparer
                // maps it to the upper-case key.
                answerByParent[answer.AnswerId.Split('-', 'f')[0]].Add(answer);
            }

            var segmentIds = screenBuilder.AllSegmentBuilders.Select(s => s.SegmentId);
            foreach (var segmentId in segmentIds)
            {
                // A segment on screen that has history but no posted answers gets an entry
                // carrying only the history order, replacing its earlier answers.
                if (AnswerHistory.GetAnswer(segmentId) != null && !answerByParent.ContainsKey(segmentId))
                {
                    AnswerHistory.UpdateCurrent(new InterviewData { HistoryOrder = interviewData.HistoryOrder }, segmentId.ToUpperInvariant());
                }
            }

            foreach (var group in answerByParent)
            {
                // Each group is written under its upper-case parent key with the request's history
                // order.
                AnswerHistory.UpdateCurrent(new InterviewData { HistoryOrder = interviewData.HistoryOrder, Answers = group.Value }, group.Key);
            }
        }

        private Task<InterviewResult> ValidButtonAsync(ButtonDefinition usedButton, CancellationToken cancellationToken)
        {
            // A permitted button returns null, so the bookkeeping chain goes on to the handler.
            if (!_context.Survey.UnavailableButtonsDefinition.Contains(usedButton.Name))
            {
                return Task.FromResult<InterviewResult>(null);
            }

            var screenBuilder = _context.GetExtension<IScreenBuilder>();
            // The unavailable-button error is put on the last segment builder, in the current
            // language and for this interview type. The rebuilt screen is returned without a
            // button name.
            var last = screenBuilder.AllSegmentBuilders.Last();
            last.ValidationError = ValidationErrorCode.InterviewButtonUnavailable;
            last.ValidationErrorText = _context.Survey.GetLocalizedErrorMessage(ErrorMessageDefinition.InterviewButtonUnavailable,
                VariableValuesHelper.CurrentLanguage, _context.InterviewType).MessageFormat;
            return CreateResultAsync(screenBuilder.Build(), null, cancellationToken);
        }

        private async Task<InterviewResult> HandleContinueButtonAsync(InterviewData interviewData, ButtonDefinition button, CancellationToken cancellationToken)
        {
            // Start and Next share this path: answers are handled first, then the resulting screen
            // is wrapped.
            var screen = await HandleAnswerAsync(interviewData, cancellationToken);
            var result = await CreateResultAsync(screen, button, cancellationToken);
            return result;
        }

        private async Task<InterviewResult> CreateResultAsync(Screen screen, ButtonDefinition button, CancellationToken cancellationToken)
        {
            if (screen != null)
            {
                // The screen carries the navigation history order, which SynchronizeHistoryAsync
                // later compares with the order posted back.
                screen.HistoryOrder = NavigationHistory.CurrentScreenHistoryOrder;
            }

            // We need to do this, cause we may be ending or doing a website change at the date/time (in the same second)
            _context.LastActivity = DateTime.UtcNow > _context.LastActivity ? DateTime.UtcNow : _context.LastActivity.AddMilliseconds(1.0);

            // A null screen means the request leaves the questionnaire; everything after the early
            // return runs only then.
            var status = screen != null ? InterviewStatusCode.Render : InterviewStatusCode.Completed;
            var interviewResult = new InterviewResult
            {
                Screen = screen,
                Status = new InterviewStatus { StatusCode = status },
                ButtonName = button,
                StartId = StartId,
                DomainId = DomainId,
                SurveyId = SurveyId,
                ETag = SurveyETag
            };
            if (status != InterviewStatusCode.Completed)
            {
                return interviewResult;
            }

            // If endreason is not yet set, set it to Successful
            if (IsActive)
            {
                _context.InterviewEndReason = SystemResponseCode.Successful;
            }
            // The end reason is sent to relocation as invariant decimal text and also returned as
            // EndReason.
            var endreason = (int)_context.InterviewEndReason;
            interviewResult.Status.RelocationUrl = _context.Survey.Relocation(endreason.ToString(CultureInfo.InvariantCulture), ActiveSampleRecord);
            interviewResult.RespondentKey = RespondentKey;
            // Continue codes such as Interrupted or StoppedByInterviewer give a completed result
            // without InterviewFinished, so no end page is rendered for them.
            if (!IsContinue(_context.InterviewEndReason))
            {
                interviewResult.Status.InterviewFinished = true;
            }

            interviewResult.Status.EndReason = endreason;
            interviewResult.Status.IsTestInterview = _context.InterviewType.IsTest();
            // For CAPI, the final data is stored first and the temporary copy is deleted
            // afterwards.
            if (_context.Survey.Channel == InterviewChannel.Capi)
            {
                await StoreDataCapiAsync(cancellationToken);
                await DeleteTempCapiInterviewDataAsync(cancellationToken);
            }

            return interviewResult;
        }

        private Screen SetPaused()
        {
            // The null return makes CreateResultAsync take the completed path.
            _context.InterviewEndReason = SystemResponseCode.Interrupted;
            return null;
        }

        private Screen SetStopped()
        {
            // The null return makes CreateResultAsync take the completed path.
            _context.InterviewEndReason = SystemResponseCode.StoppedByInterviewer;
            return null;
        }

        private void InitializePredefinedVariables()
        {
            var isTestVariableIndex = _context.Survey.Questionnaire.SystemIsTestVariableIndex;
            // -1 means the questionnaire has no is-test variable. Otherwise it is set to 1.0 for
            // test interview types and 0.0 for others.
            if (isTestVariableIndex != -1)
            {
                VariableValuesHelper.SetVariableValue(isTestVariableIndex, 0, InterviewType.IsTest() ? 1.0 : 0.0);
            }
        }

        private static bool IsContinue(SystemResponseCode responseCode)
        {
            // Codes listed here give Continue in EndWithReason and leave InterviewFinished unset
            // in CreateResultAsync; any other code counts as an end.
            return responseCode.IsOneOf(
                SystemResponseCode.Active,
                SystemResponseCode.StoppedByInterviewer,
                SystemResponseCode.TimedOut,
                SystemResponseCode.EmergencyStop,
                SystemResponseCode.Interrupted,
                SystemResponseCode.HandedOver,
                SystemResponseCode.SystemStopped);
        }

        private async Task<InterviewResult> MaintainStandardBookKeepingAndHandleAsync(
            InterviewData interviewData,
            ButtonDefinition usedButton,
            Func<Task<InterviewResult>> handleMethod,
            CancellationToken cancellationToken)
        {
            // interviewData must not be null; SynchronizeHistoryAsync reads its history order and
            // hash.
            Ensure.ArgumentNotNull(interviewData, "interviewData");

            Position.TreatAsNewInstance = false;

            // Each step returns null to pass on, and the first non-null result wins, so the
            // handler runs only when there is no resume result, the request is current and the
            // button is allowed.
            var result = await ResultFromResumeAsync(usedButton, cancellationToken)
                            ?? await SynchronizeHistoryAsync(interviewData, usedButton, cancellationToken)
                            ?? await ValidButtonAsync(usedButton, cancellationToken)
                            ?? await handleMethod();

            // Kept so that a repeated request for an old screen gets this same result back.
            _lastResult = result;

            return result;
        }

        private async Task<InterviewResult> ResultFromResumeAsync(ButtonDefinition usedButton, CancellationToken cancellationToken)
        {
            // Acts only while a resume left a screen or marked completion; the screen is used
            // once, but the completed flag stays set.
            if (!(_screenFromResumer != null || _resumeCompletedInterview))
            {
                return null;
            }

            var result = await CreateResultAsync(_screenFromResumer, usedButton, cancellationToken);
            _screenFromResumer = null;
            return result;
        }

        private async Task<InterviewResult> SynchronizeHistoryAsync(InterviewData interviewData, ButtonDefinition usedButton, CancellationToken cancellationToken)
        {
            // Close and Pause skip the check and leave the stored request hash unchanged.
            if (usedButton.Equals(ButtonDefinition.Close) || usedButton.Equals(ButtonDefinition.Pause))
            {
                return null;
            }

            InterviewResult result = null;
            // A history order other than the current screen's marks the request as stale, such as
            // a repeated click or a browser navigation.
            if (!NavigationHistory.IsCurrentScreen(interviewData.HistoryOrder))
            {
                _log.Warning("PREVENTING MULTIPLE BUTTON CLICKS ON SAME PAGE");

                // A stale request returns the last result when there is one, without rendering.
                if (_lastResult != null)
                {
                    return _lastResult;
                }

                var variableValuesHelper = _context.GetExtension<IVariableValuesHelper>();
                
                var screen = await ScreenRenderer.RenderScreenFromCurrentAsync(true, cancellationToken);
                var lastSegment = screen.ActiveSegments.Last();
                // A request whose hash matches the stored one counts as a refresh and gets no
                // warning; any other stale request shows the do-not-use-browser-buttons error on
                // the last segment.
                if (!NavigationHistory.IsRefresh(interviewData.GetHashCode()))
                {
                    lastSegment.ValidationError = ValidationErrorCode.DoNotUseBrowserButtonToNavigate;
                    lastSegment.ValidationErrorText = _context.Survey.GetLocalizedErrorMessage(ErrorMessageDefinition.DoNotUseBrowserButtonToNavigate, variableValuesHelper.CurrentLanguage, _context.InterviewType).MessageFormat;
                }

                result = await CreateResultAsync(screen, null, cancellationToken);
            }

            // The hash is stored for every request that reaches here, stale or not, so a following
            // request with the same hash is seen as a refresh.
            NavigationHistory.StoreLastRequestHash(interviewData.GetHashCode());
            return result;
        }
    }
}
