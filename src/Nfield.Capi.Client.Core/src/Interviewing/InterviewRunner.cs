/*
 * Drives one interview at a time for the client. Starting or resuming builds an engine interview
 * for a survey, stores it in an InterviewWrapper that replaces the container's binding, and
 * returns the interview page location. Later calls (Post, ContinueInterview, StopInterview,
 * PauseInterview, DiscardInterview) resolve that wrapper and pass data through the engine. Each
 * engine call maps the contract InterviewData to the engine type, runs an engine handler, maps the
 * engine result back and stamps the survey and interview ids on it. Every public method locks one
 * shared object and runs its async work synchronously, so calls on this singleton run one after
 * another. Start or resume has to run before the other interview calls, because they all read the
 * wrapper it binds.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;
using TordeRia.Nfield;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.TemplateHelpers;
using Serilog;
using InterviewRestorePurpose = TordeRia.Nfield.InterviewEngine.InterviewRestorePurpose;
using InterviewRestoreStrategy = TordeRia.Nfield.InterviewEngine.InterviewRestoreStrategy;
using SystemResponseCode = TordeRia.Nfield.InterviewEngine.SystemResponseCode;

namespace Nfield.Capi.Client.Core.Interviewing
{
    /// <summary>
    /// This class is responsible for running an interview. It encapsulates all the needed operations to make one of the dozen
    /// screens the cohesive unit known as an interview.
    /// </summary>
    [Binding(typeof(IInterviewRunner), Behavior = BindingBehavior.Singleton)]
    internal partial class InterviewRunner : IInterviewRunner
    {
        private readonly ILogger _log;
        private readonly ISurveyRegistry _surveyRegistry;
        private readonly IInterviewFactory _interviewFactory;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly ITemplateViewEngineCacheGenerator _templateViewEngineCacheGenerator;
        private readonly IInterviewMapper _interviewMessageMapper;
        private readonly IDependencyResolver _dependencyResolver;
        private readonly IAppCenterEventTraker _appCenterEventTraker;

        /// <summary>
        /// Shared by every public method so that starting, posting, saving and discarding never
        /// overlap on the single bound interview; the async work finishes inside the lock because
        /// AsyncHelper.RunSync blocks until it completes.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Rejects any null dependency through Ensure before storing it; the logger is scoped to
        /// this type so its entries carry this class as their source context.
        /// </summary>
        public InterviewRunner(
            ISurveyRegistry surveyRegistry,
            ITemplateViewEngineCacheGenerator templateViewEngineCacheGenerator,
            ILogger log,
            ICurrentInterviewRepository currentInterviewRepository,
            IDependencyResolver dependencyResolver,
            IInterviewFactory interviewFactory, 
            IAppCenterEventTraker appCenterEventTraker,
            IInterviewMapper interviewMapper)
        {
            Ensure.ArgumentNotNull(surveyRegistry, "surveyRegistry");
            Ensure.ArgumentNotNull(templateViewEngineCacheGenerator, "templateViewEngineCacheGenerator");
            Ensure.ArgumentNotNull(log, "log");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(appCenterEventTraker, "appCenterEventTraker");
            Ensure.ArgumentNotNull(interviewFactory, nameof(interviewFactory));
            Ensure.ArgumentNotNull(interviewMapper, nameof(interviewMapper));

            _surveyRegistry = surveyRegistry;
            _templateViewEngineCacheGenerator = templateViewEngineCacheGenerator;
            _currentInterviewRepository = currentInterviewRepository;
            _dependencyResolver = dependencyResolver;
            _interviewFactory = interviewFactory;
            _interviewMessageMapper = interviewMapper;
            _log = log.ForContext(GetType());
            _appCenterEventTraker = appCenterEventTraker;
        }

        /// <summary>
        /// Starts loading a survey.
        /// </summary>
        /// <param name="surveyId">The name of the survey to load.</param>
        /// <returns>A string with information whether the survey is loaded.</returns>
        public string StartLoadingSurvey(string surveyId)
        {
            lock (_syncRoot)
            {
                // start loading the survey
                _surveyRegistry.GetSurveyAsync(surveyId, 0, System.Threading.CancellationToken.None);
                // The task from GetSurveyAsync is not awaited, so this returns at once while the
                // registry keeps loading; StartAsync later asks the registry for the same survey
                // with the same arguments.
                return "Started loading survey...";
            }
        }

        /// <summary>
        /// Starts the warm up of the view engine cache for a specific domain
        /// </summary>
        public string WarmUp(string domainId)
        {
            lock (_syncRoot)
            {
                // Warm-up only runs until an interview starts, because StartAsync stops the cache
                // process before it loads the survey.
                _templateViewEngineCacheGenerator.StartCacheProcess(domainId);
                _log.Information(String.Format("View engine warmup/cache process started for domain {0}...", domainId));
                return "View engine cache process started...";
            }
        }

        /// <summary>
        /// Stops the warm up of the view engine cache
        /// </summary>
        public string StopWarmUp()
        {
            lock (_syncRoot)
            {
                _templateViewEngineCacheGenerator.StopCacheProcess();
                _log.Information("View engine warmup/cache process is stopped...");
                return "View engine cache process stopped...";
            }
        }

        /// <summary>
        /// Starts an interview. 
        /// </summary>
        /// <param name="surveyId">The name of the survey to launch.</param>
        /// <param name="interviewerId"> Interviewer Id</param>
        /// <param name="domainId">The domain Id</param>
        /// <returns>A string indicating teh location</returns>
        public string StartInterview(string surveyId, string interviewerId, string domainId)
        {
            lock (_syncRoot)
            {
                // Passing false makes StartAsync build a fresh interview without restoring any
                // earlier state.
                return AsyncHelper.RunSync(() => StartAsync(surveyId, interviewerId, domainId , false));
            }
        }

        public string ResumeInterview(string surveyId, string interviewerId, string domainId)
        {
            lock (_syncRoot)
            {
                // Takes the same path as StartInterview, but true makes StartAsync restore the
                // engine from resume data (see InterviewStateStorageStrategy) before the wrapper
                // is bound.
                return AsyncHelper.RunSync(() => StartAsync(surveyId, interviewerId, domainId, true));
            }
        }

        /// <summary>
        /// Stops the survey and saves the gathered information.
        /// </summary>
        /// <param name="surveyId">The name of the survey to stop.</param>
        /// <param name="interviewId">Interview ID</param>
        /// <returns>The result of the interview.</returns>
        public InterviewResult StopInterview(string surveyId, string interviewId)
        {
            lock (_syncRoot)
            {
                _log
                    .WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("interviewId", interviewId)
                    .Debug("Stopping interview");

                // Only the interview id is filled in, so the posted data carries no field values.
                var data = new InterviewData
                {
                    InterviewId = interviewId
                };

                var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

                // SaveBackupAndExitAsync is passed as the handler, so the generic
                // HandleButtonAsync maps the data, calls it, and stamps the survey and interview
                // ids on the result.
                return AsyncHelper.RunSync(() => HandleButtonAsync(data, wrapper, wrapper.Interview.SaveBackupAndExitAsync));
            }
        }

        public InterviewResult PauseInterview(string surveyId, string interviewId)
        {
            lock (_syncRoot)
            {
                _log
                    .WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("interviewId", interviewId)
                    .Debug("Pausing interview");

                var data = new InterviewData
                {
                    InterviewId = interviewId
                };

                var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

                // Differs from StopInterview only in calling SaveResumableBackupAndExitAsync
                // instead of SaveBackupAndExitAsync.
                return AsyncHelper.RunSync(() => HandleButtonAsync(data, wrapper, wrapper.Interview.SaveResumableBackupAndExitAsync));
            }
        }

        /// <summary>
        /// Stops the survey without saving the gathered information.
        /// </summary>
        /// <param name="surveyId">The name of the survey to stop.</param>
        /// <param name="interviewId">Interview ID</param>
        /// <returns>The result of the interview.</returns>
        public InterviewResult DiscardInterview(string surveyId, string interviewId)
        {
            lock (_syncRoot)
            {
                _log
                    .WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("interviewId", interviewId)
                    .Debug("Stopping interview without saving");

                // Runs without RunSync because the engine's EndWithReason call used there is
                // synchronous.
                return HandleDiscardasync();
            }
        }

        /// <summary>
        /// Continues the interview and returns the current screen.
        /// </summary>
        /// <param name="surveyId">The survey ID.</param>
        /// <param name="interviewId">Interview ID</param>
        /// <returns>
        /// Renders the current screen of the interview.
        /// </returns>
        public InterviewResult ContinueInterview(string surveyId, string interviewId)
        {
            lock (_syncRoot)
            {
                _log.WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("interviewId", interviewId)
                    .Debug("Continue interview");

                // Renders whichever screen the engine is currently on, without posting any field
                // data.
                return AsyncHelper.RunSync(() => ContinueAsync(surveyId, interviewId));
            }
        }

        /// <summary>
        /// Show the error screen
        /// </summary>
        /// <param name="errorMessage">The error message that needs to be shown</param>
        /// <returns>HTML</returns>
        public string ErrorInterview(string errorMessage)
        {
            lock (_syncRoot)
            {
                // Builds a page that shows the HTML-encoded message and, after 2000 ms, sends the
                // browser to the end-interview view with the current interview's ids from the
                // repository. The doubled braces escape the JavaScript function body for
                // string.Format. The booleans are lowered (True becomes true) to match JavaScript.
                // EndReason is fixed at 20 and IsSuspended at false.
                return string.Format(CultureInfo.InvariantCulture, @"<html>
                <head>
                  <script type='text/javascript'>
                    setTimeout(function () {{
                      window.location = 'http://127.0.0.1:8080/Views/EndInterview.html?SurveyId={0}&SamplingPointId={1}&InterviewId={2}&HasWorkPackage={3}&EndReason={4}&IsTestInterview={5}&AddressId={6}&IsSuspended={7}';
                    }}, 2000);
                  </script>
                </head>
                <body>
                  <p>Error : {8}</p>
                </body>
            </html>", _currentInterviewRepository.SurveyId, _currentInterviewRepository.SamplingPointId, _currentInterviewRepository.InterviewId, _currentInterviewRepository.HasWorkPackage.ToString(CultureInfo.InvariantCulture).ToInvariantLower(), 20, _currentInterviewRepository.IsTest.ToString(CultureInfo.InvariantCulture).ToInvariantLower(), _currentInterviewRepository.AddressId, false, System.Net.WebUtility.HtmlEncode(errorMessage));
            }
        }

        /// <summary>
        /// Handles a posted User Interface event.
        /// </summary>
        /// <param name="buttonName">The name of the button that was pressed.</param>
        /// <param name="data">The values of the fields as they were posted.</param>
        /// <returns>The result of the interview.</returns>
        public InterviewResult Post(string buttonName, InterviewData data)
        {
            lock (_syncRoot)
            {
                _log.WithCustomProperty("buttonName", buttonName).Debug("Post - button");

                // The button name picks the engine handler; an unknown name throws
                // ArgumentException, which reaches the caller through RunSync.
                return AsyncHelper.RunSync(() => HandleButtonAsync(buttonName, data));
            }
        }

        #region Private methods

        private async Task<string> StartAsync(string surveyId, string interviewerId, string domainId, bool isInterviewingResuming)
        {
            try
            {
                // Any warm-up started by WarmUp is stopped before the survey loads.
                _templateViewEngineCacheGenerator.StopCacheProcess();

                // The interview id comes from the repository, not from the caller, so the
                // repository must already hold the current interview's data.
                var interviewId = _currentInterviewRepository.InterviewId;
                _log
                    .WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("interviewId", interviewId)
                    .Debug("Starting interview");
                var survey = await _surveyRegistry.GetSurveyAsync(surveyId, 0, System.Threading.CancellationToken.None).ConfigureAwait(false);
                // The repository's IsTest flag picks the link type: test interviews link to the
                // survey through its internal test id, live ones through the live id.
                var interview = await _interviewFactory.CreateNewAsync(domainId, survey, _currentInterviewRepository.IsTest ? SurveyLinkType.InternalTestId : SurveyLinkType.LiveId, interviewId, interviewerId).ConfigureAwait(false);

                // The quota and address flags are true when the repository's QuotaLevels and
                // AddressId strings are non-empty.
                AddTrackEventInfo(survey.Id, isInterviewingResuming, _currentInterviewRepository.IsTest, _currentInterviewRepository.HasWorkPackage,
                    !string.IsNullOrEmpty(_currentInterviewRepository.QuotaLevels), !string.IsNullOrEmpty(_currentInterviewRepository.AddressId));

                if (isInterviewingResuming)
                {
                    // Resumed state is restored before the wrapper is bound, so every later call
                    // resolves the restored interview.
                    await interview.RestoreAsync(InterviewRestoreStrategy.FromResumeData, InterviewRestorePurpose.ContinueInterview, survey.ETag, new System.Threading.CancellationToken()).ConfigureAwait(false);
                }

                var wrapper = new InterviewWrapper { Interview = interview };
                // Replaces the container's InterviewWrapper instance; every later
                // Resolve<InterviewWrapper> in this class returns this wrapper until the next
                // start.
                _dependencyResolver.AddBindings(new ReplaceInstanceBinder<InterviewWrapper>(wrapper));

                // Set domain id in interview context data
                InterviewContextData.Instance.DomainId = domainId;

                _log
                    .WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("interviewId", interviewId)
                    .Debug("Created interview");

                // Example: an InterviewUrl of '/Interview' with survey 'S1' and interview 'I9'
                // gives '/Interview/S1/I9'.
                var redirectLocation = "{0}/{1}/{2}".FormatInvariant(ClientData.ScreensUrls.InterviewUrl, surveyId, interviewId);
                _log
                    .WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("location", redirectLocation)
                    .Debug("Redirect to location");
                return redirectLocation;
            }
            catch (Exception e)
            {
                // When the failure wraps another exception, the inner message is shown instead of
                // the outer one.
                var message = e.InnerException?.Message ?? e.Message;

                _log.WithCustomProperty("surveyId", surveyId).Debug(e, "Exception while loading survey");
                // Errors return a location instead of throwing, so the caller gets a redirect
                // either way: the error screen URL with the message appended as the last path
                // segment.
                var redirectLocation = "{0}/{1}".FormatInvariant(ClientData.ScreensUrls.ErrorUrl, message);
                _log
                    .WithCustomProperty("surveyId", surveyId)
                    .WithCustomProperty("location", redirectLocation)
                    .Debug("Redirect to location");

                return redirectLocation;
            }
        }

        /// <summary>
        /// Pushes one tracking entry per flag, as yes/no text, plus the current memory use and the
        /// survey id.
        /// </summary>
        private void AddTrackEventInfo(string surveyId, bool isResuming , bool isTest, bool hasWorkPackage, bool hasQuota, bool hasAddress)
        {
            _appCenterEventTraker.PushEventTrackInfo(EventInfo.IsResuming, isResuming.ToYesNo());
            _appCenterEventTraker.PushEventTrackInfo(EventInfo.IsTest, isTest.ToYesNo());
            _appCenterEventTraker.PushEventTrackInfo(EventInfo.HasWorkPackage, hasWorkPackage.ToYesNo());
            _appCenterEventTraker.PushEventTrackInfo(EventInfo.HasQuota, hasQuota.ToYesNo());
            _appCenterEventTraker.PushEventTrackInfo(EventInfo.HasAddress, hasAddress.ToYesNo());
            // GetTotalMemory(false) reads the bytes currently allocated without forcing a garbage
            // collection.
            _appCenterEventTraker.PushEventTrackInfo(EventInfo.MemoryAllocated, System.GC.GetTotalMemory(false));
            _appCenterEventTraker.PushEventTrackInfo(EventInfo.SurveyId, surveyId);
        }

        private async Task<InterviewResult> ContinueAsync(string surveyId, string interviewId)
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            // first create the screen
            _log.Debug("Calling RenderCurrentScreen on Interview");

            // Exceptions from rendering reach the caller directly; only failures in the mapping
            // below are logged before being rethrown.
            var result = await wrapper.Interview.RenderCurrentScreenAsync(new System.Threading.CancellationToken()).ConfigureAwait(false);

            try
            {
                _log.Debug("Mapping EngineResult to Contract");
                var interviewResult = _interviewMessageMapper.Map(result);
                _log.Debug("Interview started, first screen created");
                interviewResult.SurveyId = surveyId;
                interviewResult.InterviewId = interviewId;
                return interviewResult;
            }
            catch (Exception e)
            {
                _log.Error(e, "Exception while mapping");
                throw;
            }
        }

        /// <summary>
        /// Ends the interview as Abandoned with no data, so nothing is saved, then maps the engine
        /// result the same way the button paths do.
        /// </summary>
        private InterviewResult HandleDiscardasync()
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            var result = wrapper.Interview.EndWithReason(SystemResponseCode.Abandoned, null);
            var interviewResult = _interviewMessageMapper.Map(result);
            interviewResult.SurveyId = wrapper.Interview.Survey.Id;
            interviewResult.InterviewId = wrapper.Interview.InterviewId;
            return interviewResult;
        }
       
        /// <summary>
        /// A posted button goes to the engine's handler of that button; the name is the page's
        /// "button-" field without its prefix (Start, Next, Back, Clear, Pause, Close).
        /// </summary>
        private Task<InterviewResult> HandleButtonAsync(string buttonName, InterviewData interviewData)
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();
            var interview = wrapper.Interview;

            Func<TordeRia.Nfield.InterviewEngine.InterviewData, System.Threading.CancellationToken, Task<TordeRia.Nfield.InterviewEngine.InterviewResult>> method;
            // Matching ignores case, and a null name becomes empty. For example, 'next' and 'Ok'
            // both reach HandleOkAsync, 'Close' and 'Stop' both reach HandleStopAsync, and null
            // falls to the default case and throws.
            switch ((buttonName ?? string.Empty).ToUpperInvariant())
            {
                case "START":
                    method = interview.HandleStartAsync;
                    break;
                case "NEXT":
                case "OK":
                    method = interview.HandleOkAsync;
                    break;
                case "BACK":
                    method = interview.HandleBackAsync;
                    break;
                case "CLEAR":
                    method = interview.HandleClearAsync;
                    break;
                case "PAUSE":
                    method = interview.HandlePauseAsync;
                    break;
                case "CLOSE":
                case "STOP":
                    method = interview.HandleStopAsync;
                    break;
                default:
                    throw new ArgumentException("Unknown button: " + buttonName, nameof(buttonName));
            }

            return HandleButtonAsync(interviewData, wrapper, method);
        }

        /// <summary>
        /// Converts the contract data to the engine type, awaits the handler, and converts the
        /// result back. It then sets the ids from the wrapper's interview rather than from anything
        /// the engine returned.
        /// </summary>
        private async Task<InterviewResult> HandleButtonAsync(InterviewData interviewData, InterviewWrapper wrapper, Func<TordeRia.Nfield.InterviewEngine.InterviewData, System.Threading.CancellationToken, Task<TordeRia.Nfield.InterviewEngine.InterviewResult>> method)
        {
            var engineData = _interviewMessageMapper.Map(interviewData);
            var result = await method(engineData, new System.Threading.CancellationToken()).ConfigureAwait(false);
            var interviewResult = _interviewMessageMapper.Map(result);
            interviewResult.SurveyId = wrapper.Interview.Survey.Id;
            interviewResult.InterviewId = wrapper.Interview.InterviewId;

            return interviewResult;
        }
        #endregion
    }
}
