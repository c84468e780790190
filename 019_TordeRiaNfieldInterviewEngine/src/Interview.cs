/*
 * Runs one interview session over a survey. The constructor builds an execution context for the
 * respondent, or, if the survey reports an error code, stores an error end result straight away.
 * Each public handler takes `_syncRoot` and returns the cached `_endResult` once the interview has
 * ended. Otherwise it goes through `MaintainStandardBookKeepingAndHandle`, which syncs navigation
 * history, checks that the button is allowed and then runs the button-specific step. Most paths
 * end in `CreateResult`: a null screen there means completion, which stores answers, computes the
 * relocation URL and caches the result. Context services are resolved lazily and kept in fields,
 * and `EndWithReason` stores data and then drops the context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using TordeRia.Counters;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine
{
    [Binding(typeof(IInterview))]
    internal class Interview : IInterview, IExtensibleObject<IInterview>
    {
        /// <summary>
        /// Returned by `SurveyId` when there is no context or no survey, for example after
        /// `ClearInterview` or when construction hit a survey error.
        /// </summary>
        internal const string NoSurveyId = "None";
        /// <summary>
        /// Returned by `DomainId` under the same conditions as `NoSurveyId`.
        /// </summary>
        internal const string NoDomainId = "None";
        /// <summary>
        /// Guards state shared by the handlers, `EndWithReason`, `SurveyId`, `DomainId`,
        /// `ErrorMessages` and `GetScreenStyles`; `Active`, `IsTest`, `InterviewNumber` and
        /// `RespondentKey` read without it.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// This field and the service fields after it are backing stores for the lazy properties
        /// below; each is filled from `_context` on first access and reused afterwards.
        /// </summary>
        private IAnswerHistory _answerHistory;
        private IExecutingBlockContainer _executingBlockContainer;
        private IInterviewDataConstraintValidator _interviewDataConstraintValidator;
        private IInterviewQuestionData _interviewQuestionData;
        private IVariableValuesHelper _variableValuesHelper;
        private IPosition _position;
        private IInterviewSampleRecord _interviewSampleRecord;
        private IScreenRenderer _screenRenderer;
        private IExecutionContext _context;
        private IInterviewAnswerDataStorage _interviewAnswerDataStorage;
        /// <summary>
        /// Once non-null the interview is over: `StartInterview` and every `Handle` method return
        /// this instead of doing work, and `Active` becomes false. It is set by `SetErrorEndResult`
        /// and by `CreateResult` on completion.
        /// </summary>
        private InterviewResult _endResult;
        private INavigationHistory _navigationHistory;
        private readonly IResumeDataFactory _resumeDataFactory;
        private readonly IExtensionCollection<IInterview> _extensions;
        private readonly IPerformanceMeter _performanceMeter;
        /// <summary>
        /// UTC moment of construction; unlike `LastActivity`, nothing in this class updates it
        /// later.
        /// </summary>
        internal DateTime StartTime;
        private readonly IActionsLog _log;

        /// <summary>
        /// `survey` is dereferenced without an `Ensure` check. A nonzero `ErrorCode` skips context
        /// creation, so `_context` stays null and `_endResult` already holds the survey's error
        /// message. `extensions` may be null, in which case none are registered.
        /// </summary>
        public Interview(IActionsLog actionsLog, IExecutionContextFactory executionContextFactory,
            IResumeDataFactory resumeDataFactory, IEnumerable<IExtension<IInterview>> extensions,
            IPerformanceMeter performanceMeter, ISurvey survey, string respondentKey, string interviewerId)
        {
            Ensure.ArgumentNotNull(actionsLog, "actionsLog");
            Ensure.ArgumentNotNull(executionContextFactory, "executionContextFactory");
            Ensure.ArgumentNotNull(resumeDataFactory, "resumeDataFactory");
            Ensure.ArgumentNotNull(performanceMeter, "performanceMeter");
            _log = actionsLog.GetLogger("Interview");
            _log.Verbose("Inside Interview constructor");
            // A fresh GUID string per instance; it scopes `StartEndLogger` entries and is the key
            // passed to `StoreData`.
            Id = Guid.NewGuid().ToString();
            // Both fields get the same instant, which also becomes the context's initial interview
            // start time.
            StartTime = LastActivity = DateTime.UtcNow;
            if (survey.ErrorCode == 0)
            {
                _context = executionContextFactory.CreateContext(respondentKey, survey, interviewerId);
                _context.InterviewStartTime = LastActivity;
            }
            else
            {
                // Without a context, `SurveyId`, `DomainId`, `RespondentKey` and `InterviewNumber`
                // fall back to defaults, and `StartInterview` returns this stored result before
                // touching `_context`.
                SetErrorEndResult(survey.ErrorMessage);
            }
            _resumeDataFactory = resumeDataFactory;
            _performanceMeter = performanceMeter;
            // The collection receives this instance as its owner before any extension is added.
            _extensions = new ExtensionCollection<IInterview>(this);
            if (extensions != null)
            {
                foreach (IExtension<IInterview> extension in extensions)
                {
                    _log.Verbose("Registering extension {0}", extension.GetType().Name);
                    _extensions.Add(extension);
                }
            }
        }

        private IAnswerHistory AnswerHistory
        {
            // Like the other lazy properties, this needs `_context` to be non-null the first time
            // it is read; once cached it is returned even after the context is cleared.
            get { return _answerHistory ?? (_answerHistory = _context.GetExtension<IAnswerHistory>()); }
        }

        private IExecutingBlockContainer ExecutingBlockContainer
        {
            get
            {
                return _executingBlockContainer ??
                    (_executingBlockContainer = _context.GetExtension<IExecutingBlockContainer>());
            }
        }

        private IInterviewAnswerDataStorage InterviewAnswerDataStorage
        {
            get
            {
                return _interviewAnswerDataStorage ??
                    (_interviewAnswerDataStorage = _context.GetExtension<IInterviewAnswerDataStorage>());
            }
        }

        private IInterviewDataConstraintValidator InterviewDataConstraintValidator
        {
            get
            {
                return _interviewDataConstraintValidator ??
                    (_interviewDataConstraintValidator = _context.GetExtension<IInterviewDataConstraintValidator>());
            }
        }

        private IVariableValuesHelper VariableValuesHelper
        {
            get
            {
                return _variableValuesHelper ??
                    (_variableValuesHelper = _context.GetExtension<IVariableValuesHelper>());
            }
        }

        private IPosition Position
        {
            get { return _position ?? (_position = _context.GetExtension<IPosition>()); }
        }

        private IInterviewSampleRecord InterviewSampleRecord
        {
            get
            {
                return _interviewSampleRecord ??
                    (_interviewSampleRecord = _context.GetExtension<IInterviewSampleRecord>());
            }
        }

        private IInterviewQuestionData InterviewQuestionData
        {
            get
            {
                return _interviewQuestionData ?? (_interviewQuestionData = _context.GetExtension<IInterviewQuestionData>());
            }
        }

        private IScreenRenderer ScreenRenderer
        {
            get { return _screenRenderer ?? (_screenRenderer = _context.GetExtension<IScreenRenderer>()); }
        }

        private INavigationHistory NavigationHistory
        {
            get { return _navigationHistory ?? (_navigationHistory = _context.GetExtension<INavigationHistory>()); }
        }

        #region IInterview Members

        /// <summary>
        /// Sequence on a first start: set the position to the questionnaire's first block,
        /// initialize the sample record, the header, the variables and the predefined variables,
        /// then either resume from stored data or render from the current position. A later call
        /// with a position already set only rebuilds the current screen.
        /// </summary>
        public InterviewResult StartInterview()
        {
            lock (_syncRoot)
            {
                if (_endResult != null) return _endResult;
                LastActivity = DateTime.UtcNow;
                // This error result is returned but not stored in `_endResult`, so the interview
                // stays active and the next call checks the survey again.
                if (_context.Survey.ErrorCode != 0)
                    return new InterviewResult
                    {
                        Status = new InterviewStatus
                        {
                            StatusReason = _context.Survey.ErrorMessage,
                            StatusCode = InterviewStatusCode.InterviewerError
                        }
                    };
                _log.Verbose("Creating StartEndLogger");
                using (new StartEndLogger(_log, Id, "StartInterview"))
                {
                    _log.Verbose("Checking Position");

                    // A non-null position means the interview was already started, so the screen
                    // is rebuilt as it stands and no initialization runs again, leaving stored
                    // answers untouched.
                    if (Position.Current != null)
                    {
                        _log.Verbose("Position not null, rerendering current screen");
                        var screenBuilder = _context.GetExtension<IScreenBuilder>();
                        return CreateResult(screenBuilder.Build());
                    }

                    _log.Verbose("Creating new PositionItem");
                    // The first child of the questionnaire is the starting block, and the screen
                    // id starts as the `Guid.Empty` string until a real screen is rendered.
                    Position.Current = new PositionItem
                    {
                        Block = _context.Survey.Questionnaire.FirstChild.Element,
                        ScreenId = Guid.Empty.ToString()
                    };
                    try
                    {
                        _log.Verbose("Initialize on InterviewSampleRecord");
                        InterviewSampleRecord.Initialize();
                    }
                    catch (InterviewGetDataException exception)
                    {
                        _log.Verbose("Exception: {0}", exception.StackTrace);
                        EndWithReason(exception.Reason, exception.Message);
                        return _endResult;
                    }

                    _log.Verbose("InitializeHeader on InterviewQuestionData");
                    InterviewQuestionData.InitializeHeader();

                    _log.Verbose("InitializeVariables on InterviewSampleRecord");
                    // `UrlLanguage` is whatever the caller set before this call, and may be null
                    // if it was never set.
                    InterviewSampleRecord.InitializeVariables(UrlLanguage);

                    InitializePredefinedVariables();

                    _log.Verbose("calling InitializeResumeData");
                    // Resume bytes are looked up by interview number; when present, the resumer
                    // produces the screen instead of rendering from the first block.
                    IResumeData resumeData = InitializeResumeData();
                    if (resumeData != null)
                    {
                        _log.Verbose("Resuming");
                        return Resume(resumeData);
                    }

                    _log.Verbose("RenderScreenFromCurrent on ScreenRenderer");
                    Screen screen = ScreenRenderer.RenderScreenFromCurrent();

                    _log.Verbose("calling CreateResult");
                    return CreateResult(screen);
                }
            }
        }

        /// <summary>
        /// The resumed screen passes through `CreateResult` like any other, so a null screen from
        /// the resumer completes the interview at once.
        /// </summary>
        private InterviewResult Resume(IResumeData resumeData)
        {
            var resumer = _context.GetExtension<IInterviewResumer>();
            Screen screen = resumer.Resume(resumeData);
            return CreateResult(screen);
        }

        public int InterviewNumber
        {
            // Yields 0 when there is no context; otherwise it reads the sample record, resolving
            // it on first use.
            get { return _context != null ? InterviewSampleRecord.InterviewNumber : 0; }
        }

        public string Id { get; set; }

        public string RespondentKey
        {
            get { return _context != null ? _context.RespondentKey : string.Empty; }
        }

        public string UrlLanguage { get; set; }

        public string SurveyId
        {
            get { lock (_syncRoot) { return _context != null && _context.Survey != null ? _context.Survey.Id : NoSurveyId; } }
        }

        public string DomainId
        {
            get
            {
                lock (_syncRoot)
                {
                    return _context != null && _context.Survey != null ? _context.Survey.DomainId : NoDomainId;
                }
            }
        }

        /// <summary>
        /// Resets the context start time to now, overriding the value set at construction, and
        /// stores it before handling the posted answers as a Next-style continue tagged with the
        /// Start button.
        /// </summary>
        public InterviewResult HandleStart(InterviewData interviewData)
        {
            lock (_syncRoot)
            {
                if (_endResult != null) return _endResult;
                _context.InterviewStartTime = DateTime.UtcNow;
                InterviewQuestionData.StoreInterviewStartTime();
                // `HandleContinueButton` locks `_syncRoot` again on this thread; C# `lock` is
                // reentrant, so this nested acquisition does not block.
                using (new StartEndLogger(_log, Id, "HandleStart")) return MaintainStandardBookKeepingAndHandle(interviewData, ButtonDefinition.Start, () => HandleContinueButton(interviewData, ButtonDefinition.Start));
            }
        }

        public InterviewResult HandleOk(InterviewData interviewData)
        {
            lock (_syncRoot)
            {
                if (_endResult != null) return _endResult;
                using (new StartEndLogger(_log, Id, "HandleOk")) return MaintainStandardBookKeepingAndHandle(interviewData, ButtonDefinition.Next, () => HandleContinueButton(interviewData, ButtonDefinition.Next));
            }
        }

        public InterviewResult HandleBack(InterviewData interviewData)
        {
            lock (_syncRoot)
            {
                if (_endResult != null) return _endResult;
                // `interviewData` here only feeds history synchronization; the back step itself
                // ignores it and renders by moving back.
                using (new StartEndLogger(_log, Id, "HandleBack")) return MaintainStandardBookKeepingAndHandle(interviewData, ButtonDefinition.Back, () => HandleBackButton(interviewData));
            }
        }

        public InterviewResult HandleClear(InterviewData interviewData)
        {
            lock (_syncRoot)
            {
                if (_endResult != null) return _endResult;
                using (new StartEndLogger(_log, Id, "HandleClear"))
                {
                    // Clear re-renders the current screen without storing answers or moving the
                    // position.
                    IScreenRenderer screenRenderer = _context.GetExtension<IScreenRenderer>();
                    return MaintainStandardBookKeepingAndHandle(interviewData, ButtonDefinition.Clear,
                        () => CreateResult(screenRenderer.RenderScreenFromCurrent(), ButtonDefinition.Clear));
                }
            }
        }

        public InterviewResult HandlePause(InterviewData interviewData)
        {
            lock (_syncRoot)
            {
                if (_endResult != null) return _endResult;
                using (new StartEndLogger(_log, Id, "HandlePause"))
                {
                    // `SetPaused` records `PausedByRespondent` and returns null, so `CreateResult`
                    // treats this as completion: data is stored, relocation is computed and
                    // `_endResult` is cached, but `InterviewFinished` stays false.
                    return MaintainStandardBookKeepingAndHandle(interviewData, ButtonDefinition.Pause,
                        () => CreateResult(SetPaused(), ButtonDefinition.Pause));
                }
            }
        }

        public InterviewResult HandleStop(InterviewData interviewData)
        {
            lock (_syncRoot)
            {
                if (_endResult != null) return _endResult;
                using (new StartEndLogger(_log, Id, "HandleStop"))
                {
                    // Same completion path as pause, but the end reason is `Stopped`, which also
                    // leaves `InterviewFinished` false.
                    return MaintainStandardBookKeepingAndHandle(interviewData, ButtonDefinition.Close,
                        () => CreateResult(SetStopped(), ButtonDefinition.Close));
                }
            }
        }

        public IEnumerable<Style> GetScreenStyles(string screenId)
        {
            lock (_syncRoot)
            {
                // Gives null when there is no context, for instance after `EndWithReason` has
                // cleared it.
                using (new StartEndLogger(_log, Id, "GetScreenStyles")) return _context == null ? null : _context.Styles;
            }
        }

        public DateTime LastActivity { get; private set; }

        /// <summary>
        /// Returns true when this call ended the interview or failed while trying, and false when
        /// an end result already existed. The error result is set first so `FillRelocation` can
        /// write into its status, and data is stored before `ClearInterview` because storage is
        /// reached through the context.
        /// </summary>
        public bool EndWithReason(InterviewEndReason reason, string errorText)
        {
            lock (_syncRoot)
            {
                try
                {
                    using (new StartEndLogger(_log, Id, "EndWithReason"))
                    {
                        if (_endResult == null)
                        {
                            SetErrorEndResult(errorText);
                            _context.InterviewEndReason = reason;
                            InterviewAnswerDataStorage.StoreData(Id);
                            FillRelocation(reason, _endResult.Status);
                            ClearInterview();
                            return true;
                        }
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    // On any exception the context is still cleared and the error logged;
                    // `_endResult` is non-null only if `SetErrorEndResult` had already run before
                    // the failure.
                    ClearInterview();
                    _log.Write(LogSeverityType.Error, exception, "EndWithReason");
                    return true;
                }
            }
        }

        public IEnumerable<ErrorMessage> ErrorMessages
        {
            get
            {
                lock (_syncRoot)
                {
                    using (new StartEndLogger(_log, Id, "GetErrorMessages"))
                    {
                        // Empty when there is no context or survey; otherwise there is one
                        // localized message per entry of `ErrorMessageDefinition.All`, in the
                        // current language.
                        var errorMessages = new List<ErrorMessage>();
                        if (_context != null && _context.Survey != null)
                        {
                            IVariableValuesHelper variableValuesHelper =
                                _context.GetExtension<IVariableValuesHelper>();
                            errorMessages.AddRange(ErrorMessageDefinition.All.Select(
                                definition => ((ILanguageLocalizationProvider)_context.Survey).GetLocalizedErrorMessage(definition, variableValuesHelper.CurrentLanguage)));
                        }
                        return errorMessages;
                    }
                }
            }
        }

        public bool Active
        {
            get
            {
                return _endResult == null;
            }
        }

        public bool IsTest
        {
            // Reads through the lazily resolved sample record, so the first read needs a live
            // context.
            get { return InterviewSampleRecord.IsTestRecord; }
        }

        /// <summary>
        /// Rejects any object that does not implement `IExtension&lt;IInterview&gt;` with
        /// `InvalidOperationException`. This collection is separate from the context's extensions
        /// used for services.
        /// </summary>
        public void RegisterExtension(object extension)
        {
            Ensure.ArgumentNotNull(extension, "extension");
            var extensionT = extension as IExtension<IInterview>;
            if (extensionT == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "Class {0} is not an extension", extension.GetType()));
            }

            _extensions.Add(extensionT);
        }

        public void RemoveExtension(object oldExtension)
        {
            Ensure.ArgumentNotNull(oldExtension, "oldExtension");
            var extensionT = oldExtension as IExtension<IInterview>;
            if (extensionT == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "Class {0} is not an extension", oldExtension.GetType()));
            }

            _extensions.Remove(extensionT);
        }

        /// <summary>
        /// Searches only the interview's own extension collection, not `_context.GetExtension`.
        /// </summary>
        public TExtension GetExtension<TExtension>()
        {
            return _extensions.Find<TExtension>();
        }

        public string StartId
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// History mismatches never stop handling; they only flag an error on the current segment.
        /// `ValidButton` returns a result only for an unavailable button, and `??` then skips
        /// `handleMethod` entirely.
        /// </summary>
        private InterviewResult MaintainStandardBookKeepingAndHandle(InterviewData interviewData,
            ButtonDefinition usedButton, FuncCallback<InterviewResult> handleMethod)
        {
            Ensure.ArgumentNotNull(interviewData, "interviewData");
            SynchronizeHistory(interviewData);
            return ValidButton(usedButton) ?? handleMethod();
        }

        private void SynchronizeHistory(InterviewData interviewData)
        {
            // When the posted data does not match a known navigation path, the current segment
            // gets `HistoryError` with a localized "do not use browser button" text, and
            // processing still continues.
            if (!NavigationHistory.TryGetNavigationPathTo(interviewData))
            {
                var variableValuesHelper = _context.GetExtension<IVariableValuesHelper>();
                var screenBuilder = _context.GetExtension<IScreenBuilder>();
                ISegmentBuilder segmentBuilder = screenBuilder.CurrentSegmentBuilder;
                segmentBuilder.ValidationError = ValidationErrorCode.HistoryError;
                segmentBuilder.ValidationErrorText =
                    ((ILanguageLocalizationProvider)_context.Survey).GetLocalizedErrorMessage(ErrorMessageDefinition.DoNotUseBrowserButtonToNavigate,
                        variableValuesHelper.CurrentLanguage).MessageFormat;
            }
        }

        private void FillRelocation(InterviewEndReason reason, InterviewStatus status)
        {
            // The reason is passed as its enum name here, whereas `CreateResult` passes the
            // numeric value as an invariant-culture string.
            status.RelocationUrl = _context.Survey.Relocation(reason.ToString(), InterviewSampleRecord.Record);
            switch (reason)
            {
                case InterviewEndReason.ExpiredTime:
                    // Only `ExpiredTime` and `ForceStop` overwrite the status reason; any other
                    // reason keeps the `errorText` given to `EndWithReason`.
                    status.StatusReason = "Interview timed out";
                    break;
                case InterviewEndReason.ForceStop:
                    status.StatusReason = "Interview forcedly stopped";
                    break;
            }
        }

        private void ClearInterview()
        {
            // After this, members that check for a null `_context` return defaults, and the
            // handlers are shielded because `_endResult` was already set.
            _context.ClearExtensions();
            _context = null;
        }

        private InterviewResult HandleBackButton(InterviewData interviewData)
        {
            Unused.Parameter(interviewData);
            return CreateResult(ScreenRenderer.RenderScreenByMovingBack(), ButtonDefinition.Back);
        }

        private Screen HandleAnswer(InterviewData interviewData)
        {
            var screenBuilder = _context.GetExtension<IScreenBuilder>();
            // Invalid posted data rebuilds the current screen without storing answers or moving
            // forward.
            if (!InterviewDataConstraintValidator.IsValid(interviewData))
            {
                return screenBuilder.Build();
            }

            IBlock block = Position.Current.Block;
            // The runtime id of the current block labels the timing entry and keys the answer
            // history update.
            string blockResUId = ExecutingBlockContainer.GetRuntimeId(block);

            // The measured span covers only storing the answers and updating the answer history.
            _performanceMeter.Start(string.Format(CultureInfo.InvariantCulture,
                "Interview Store answers for question: {0}", blockResUId));
            // Answers are stored together with the current position's change history before the
            // renderer advances.
            InterviewQuestionData.StoreAnswers(interviewData, Position.Current.ChangeHistory);
            AnswerHistory.UpdateCurrent(interviewData, blockResUId);
            _performanceMeter.Halt();

            return ScreenRenderer.RenderScreenByMovingForward();
        }

        private InterviewResult ValidButton(ButtonDefinition usedButton)
        {
            // A null return means the button is allowed; otherwise the current segment is marked
            // `ButtonUnavailable` and the rebuilt screen is returned.
            if (!_context.Survey.UnavailableButtonsDefinition.Contains(usedButton.Name)) return null;
            var screenBuilder = _context.GetExtension<IScreenBuilder>();
            ISegmentBuilder segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            segmentBuilder.ValidationError = ValidationErrorCode.ButtonUnavailable;
            segmentBuilder.ValidationErrorText =
                ((ILanguageLocalizationProvider)_context.Survey).GetLocalizedErrorMessage(ErrorMessageDefinition.InterviewButtonUnavailable,
                    VariableValuesHelper.CurrentLanguage).MessageFormat;
            return CreateResult(screenBuilder.Build());
        }

        private InterviewResult HandleContinueButton(InterviewData interviewData, ButtonDefinition button)
        {
            // Re-entering the lock already held by `HandleStart` or `HandleOk` is allowed on the
            // same thread.
            lock (_syncRoot)
            {
                return CreateResult(HandleAnswer(interviewData), button);
            }
        }

        /// <summary>
        /// A non-null screen yields `Ok`; null yields `Completed`. On completion a `None` end
        /// reason becomes `ScreenNotFoundReachEndOfQuestionnaire`, data is stored, and relocation
        /// uses the numeric reason. `InterviewFinished` is set unless the reason is `None`,
        /// `Stopped`, `ExpiredTime` or `PausedByRespondent`, and the result is cached. Example:
        /// pause gives `Completed` with `InterviewFinished` false, while reaching the end gives
        /// true.
        /// </summary>
        private InterviewResult CreateResult(Screen screen, ButtonDefinition button = null)
        {
            try
            {
                LastActivity = DateTime.UtcNow;
                // Navigation history is updated before the result is built, with a null button for
                // starts and re-renders.
                NavigationHistory.NavigateToScreen(button, screen);

                var interviewResult = new InterviewResult
                {
                    Screen = screen,
                    Status = new InterviewStatus
                    {
                        StatusCode = (screen != null) ? InterviewStatusCode.Ok : InterviewStatusCode.Completed
                    },
                    ButtonName = button,
                    StartId = StartId
                };

                if (interviewResult.Status.StatusCode == InterviewStatusCode.Completed)
                {
                    if (_context.InterviewEndReason == InterviewEndReason.None)
                    {
                        _context.InterviewEndReason = InterviewEndReason.ScreenNotFoundReachEndOfQuestionnaire;
                    }

                    Stopwatch stopWatch = Stopwatch.StartNew();  
                    InterviewAnswerDataStorage.StoreData(Id);
                    stopWatch.Stop();

                    var endReasonValue = (int)_context.InterviewEndReason;

                    interviewResult.Status.RelocationUrl = _context.Survey.Relocation(
                        endReasonValue.ToString(CultureInfo.InvariantCulture),
                        InterviewSampleRecord.Record);
                    interviewResult.RespondentKey = RespondentKey;

                    if (!_context.InterviewEndReason.IsOneOf(
                        InterviewEndReason.None,
                        InterviewEndReason.Stopped,
                        InterviewEndReason.ExpiredTime,
                        InterviewEndReason.PausedByRespondent))
                    {
                        interviewResult.Status.InterviewFinished = true;
                    }

                    interviewResult.Status.EndReason = endReasonValue;
                    interviewResult.Status.IsTestInterview = _context.Survey.IsTest;
                    // Caching here makes every later handler call return this same result.
                    _endResult = interviewResult;
                }
                return interviewResult;
            }
            catch (Exception exception)
            {
                // The error result is not cached, so the interview stays active, and
                // `LastActivity` may already have been updated.
                return new InterviewResult
                {
                    Status = new InterviewStatus
                    {
                        StatusCode = InterviewStatusCode.InterviewerError,
                        StatusReason = exception.Message
                    },
                    ButtonName = button
                };
            }
        }

        /// <summary>
        /// Returning null is what routes pause through completion in `CreateResult`.
        /// </summary>
        private Screen SetPaused()
        {
            _context.InterviewEndReason = InterviewEndReason.PausedByRespondent;
            return null;
        }

        private Screen SetStopped()
        {
            _context.InterviewEndReason = InterviewEndReason.Stopped;
            return null;
        }

        /// <summary>
        /// Returns null when the fetch throws `InterviewGetDataException` or yields null or empty
        /// bytes; otherwise the bytes are wrapped in a new resume data object.
        /// </summary>
        private IResumeData InitializeResumeData()
        {
            byte[] resumeData;
            try
            {
                resumeData = _context.Survey.GetResumeData(InterviewNumber);
            }
            catch (InterviewGetDataException)
            {
                return null;
            }
            if (resumeData == null || resumeData.Length == 0) return null;
            IResumeData result = _resumeDataFactory.CreateResumeData();
            result.SetData(resumeData);
            return result;
        }

        private void SetErrorEndResult(string errorText)
        {
            // Replaces any earlier end result, with no screen and the given text as the reason.
            _endResult = new InterviewResult
            {
                Status = new InterviewStatus
                {
                    StatusCode = InterviewStatusCode.InterviewerError,
                    StatusReason = errorText
                }
            };
        }

        /// <summary>
        /// A variable index of -1 means the questionnaire has no such variable, and nothing is set.
        /// Otherwise the value is 1.0 only when the survey is both test and CAPI, for example test
        /// with CAPI gives 1.0, while test without CAPI gives 0.0.
        /// </summary>
        private void InitializePredefinedVariables()
        {
            int isTestVariableIndex = _context.Survey.Questionnaire.SystemIsTestVariableIndex;
            if (isTestVariableIndex != -1)
            {
                VariableValuesHelper.SetVariableValue(isTestVariableIndex, 0,
                    (_context.Survey.IsTest && _context.Survey.IsCapi) ? 1.0 : 0.0);
            }
        }

        #region IExtensibleObject<IInterview> Members

        /// <summary>
        /// Exposes the same collection used by `RegisterExtension`, `RemoveExtension` and
        /// `GetExtension`.
        /// </summary>
        public IExtensionCollection<IInterview> Extensions
        {
            get { return _extensions; }
        }

        #endregion
    }
}
