namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    
    using TordeRia;
    using TordeRia.Counters;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield.Interviewing.Contracts;
    using TordeRia.Nfield.Interviewing.Contracts.Data;
    using Engine = TordeRia.Nfield.InterviewEngine;

    /// <summary>
    /// Android Interview Service.
    /// </summary>
    [Binding(typeof(IInterviewService), Behavior = BindingBehavior.Singleton)]
    internal class InterviewService : IInterviewService
    {
        private readonly IDependencyResolver _dependencyResolver;

        private readonly Engine.IInterviewFactory _interviewFactory;

        private readonly IInterviewMapper _interviewMapper;

        private readonly IActionsLog _log;
        
        private readonly IPerformanceMeter _performanceMeter;

        private IEnumerable<Style> _cachedStyles;

        private IEnumerable<ErrorMessage> _cachedErrorMessages;

        /// <summary>
        /// Initializes a new instance of the <see cref="InterviewService" /> class.
        /// </summary>
        /// <param name="dependencyResolver">The dependency resolver.</param>
        /// <param name="interviewFactory">The interview factory.</param>
        /// <param name="interviewMapper">The interview mapper.</param>
        /// <param name="log">The log.</param>
        /// <param name="performanceMeter">The performance meter.</param>
        public InterviewService(IDependencyResolver dependencyResolver, Engine.IInterviewFactory interviewFactory, IInterviewMapper interviewMapper, IActionsLog log, IPerformanceMeter performanceMeter)
        {
            _dependencyResolver = dependencyResolver;
            _interviewFactory = interviewFactory;
            _interviewMapper = interviewMapper;
            _log = log.GetLogger(this.GetType().Name);
            _performanceMeter = performanceMeter;

            // Warmer-upper for the first mapper call
            _interviewMapper.Map(WarmupInterviewResult);
        }

        /// <summary>
        /// Creates the survey.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <returns>The status of creating the survey.</returns>
        public InterviewStatus CreateSurvey(string script)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the interview for the supplied survey.
        /// </summary>
        /// <param name="surveyId">The survey identifier.</param>
        /// <param name="respondentKey">The respondent key.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The identifier of the newly created interview.
        /// </returns>
        public string CreateInterview(string surveyId, string respondentKey, string requestId)
        {
            _log.Debug("CreateInterview");

            // The engine interview is created first and only then bound, so a failing factory call
            // leaves the previously bound wrapper in place for later calls.
            var wrapper = new InterviewWrapper { Interview = _interviewFactory.CreateInterview(surveyId, respondentKey) };

            _log.Debug("Created interview");

            // Every later call resolves the interview through this binding rather than by the id
            // it is given, so the most recently created interview is the one all handlers act on;
            // creating a second interview replaces which one they reach.
            _dependencyResolver.AddBindings(new InstanceBinder<InterviewWrapper>(wrapper));

            // The respondent path returns the engine's interview number formatted with the
            // invariant culture, so the identifier has the same digits on every device locale,
            // while the interviewer path returns the engine's Id string instead.
            return wrapper.Interview.InterviewNumber.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates the interview for interviewer for the supplied survey.
        /// </summary>
        /// <param name="surveyId">The survey identifier.</param>
        /// <param name="interviewerId">The interviewer identifier.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The identifier of the newly created interview.
        /// </returns>
        public string CreateInterviewForInterviewer(string surveyId, string interviewerId, string requestId)
        {
            _log.Debug("CreateInterviewForInterviewer");

            var wrapper = new InterviewWrapper { Interview = _interviewFactory.CreateInterviewForInterviewer(surveyId, interviewerId) };

            _log.Debug("Created interview");

            // As with the respondent path, this binding makes the new interview the one every
            // later Start and Handle call works on.
            _dependencyResolver.AddBindings(new InstanceBinder<InterviewWrapper>(wrapper));

            // This returns the engine Id, not the interview number, so callers must not assume
            // both creation paths give identifiers of the same form.
            return wrapper.Interview.Id;
        }

        /// <summary>
        /// Start Interview.
        /// </summary>
        /// <param name="startId">The start id.</param>
        /// <param name="respondentKey">The respondent key.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>The id of the started interview.</returns>
        public string CreateInterviewFromId(string startId, string respondentKey, string requestId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Create interview with language.
        /// </summary>
        /// <param name="startId">The start id.</param>
        /// <param name="language">The language.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>The id of the started interview.</returns>
        public string CreateInterviewFromIdAndLanguage(string startId, string language, string requestId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the current state of the interview or the first screen, if the interview just started.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The interview with at least the first screen filled in.
        /// </returns>
        public InterviewResult StartInterview(string interviewId, string requestId)
        {
            _log.Debug("StartInterview");

            // The interviewId argument is not used to find the interview; whatever wrapper was
            // last bound is started.
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            _log.Debug("Calling StartInterview on Interview");
            var interviewResult = wrapper.Interview.StartInterview();

            _log.Debug("Mapping EngineResult to Contract");

            // Only the mapping step is guarded; an exception from the engine's StartInterview
            // propagates without this log entry.
            try
            {
                var result = _interviewMapper.Map(interviewResult);
                _log.Debug("Interview started, first screen created");
                return EnrichResult(result, wrapper);
            }
            catch (Exception exc)
            {
                // Only the stack trace is logged, and the exception is rethrown unchanged so
                // callers still see the original error.
                _log.Error("Exception while mapping {0}", exc.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// The mapped contracts carry no survey or interview identity, so every result returned to
        /// the screens gets both filled in here from the bound interview; a handler that skips this
        /// returns a result without them.
        /// </summary>
        private static InterviewResult EnrichResult(InterviewResult result, InterviewWrapper wrapper)
        {
            result.SurveyId = wrapper.Interview.SurveyId;
            result.InterviewId = wrapper.Interview.Id;
            return result;
        }

        /// <summary>
        /// Handles the start.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="interviewData">The interview data.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The next interview screen.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public InterviewResult HandleStart(string interviewId, InterviewData interviewData, string requestId)
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            // Styles are read for the start screen and cached before HandleStart runs, so they
            // reflect the engine's state as it was before the start data was applied.
            _cachedStyles = _interviewMapper.Map(wrapper.Interview.GetScreenStyles(interviewData.ScreenId));
            // These caches are cleared again once the start has been handled, so GetScreenStyles
            // and GetErrorMessages read the interview's current state afterwards.
            _cachedErrorMessages = _interviewMapper.Map(wrapper.Interview.ErrorMessages);

            var startResult = EnrichResult(_interviewMapper.Map(wrapper.Interview.HandleStart(_interviewMapper.Map(interviewData))), wrapper);
            _cachedStyles = null;
            _cachedErrorMessages = null;
            return startResult;
        }

        /// <summary>
        /// Handles the answer.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="interviewData">The interview data.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The next interview screen.
        /// </returns>
        public InterviewResult HandleOk(string interviewId, InterviewData interviewData, string requestId)
        {
            // Answers are read for the performance label below, so a null interviewData has to be
            // rejected before that.
            Ensure.ArgumentNotNull(interviewData, "interviewData");

            var answerIds = string.Join(", ", interviewData.Answers.Select(a => a.AnswerId));
            // This meter is started here but not halted in this method.
            _performanceMeter.Start(string.Format(CultureInfo.InvariantCulture, "Process answer(s): {0}", answerIds));

            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            return EnrichResult(_interviewMapper.Map(wrapper.Interview.HandleOk(_interviewMapper.Map(interviewData))), wrapper);
        }

        /// <summary>
        /// Handles the back.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="interviewData">The interview data.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The next interview screen.
        /// </returns>
        public InterviewResult HandleBack(string interviewId, InterviewData interviewData, string requestId)
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            return EnrichResult(_interviewMapper.Map(wrapper.Interview.HandleBack(_interviewMapper.Map(interviewData))), wrapper);
        }

        /// <summary>
        /// Handles the clear.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="interviewData">The interview data.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The next interview screen.
        /// </returns>
        public InterviewResult HandleClear(string interviewId, InterviewData interviewData, string requestId)
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            return EnrichResult(_interviewMapper.Map(wrapper.Interview.HandleClear(_interviewMapper.Map(interviewData))), wrapper);
        }

        /// <summary>
        /// Handles the pause.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="interviewData">The interview data.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The next interview screen.
        /// </returns>
        public InterviewResult HandlePause(string interviewId, InterviewData interviewData, string requestId)
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            return EnrichResult(_interviewMapper.Map(wrapper.Interview.HandlePause(_interviewMapper.Map(interviewData))), wrapper);
        }

        /// <summary>
        /// Handles the stop.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="interviewData">The interview data.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The final interview screen.
        /// </returns>
        public InterviewResult HandleStop(string interviewId, InterviewData interviewData, string requestId)
        {
            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            return EnrichResult(_interviewMapper.Map(wrapper.Interview.HandleStop(_interviewMapper.Map(interviewData))), wrapper);
        }

        /// <summary>
        /// Gets the styles for a specific screen id.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="screenId">The requested screen id.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The style list for a specific screen id.
        /// </returns>
        public IEnumerable<Style> GetScreenStyles(string interviewId, string screenId, string requestId)
        {
            // A non-null cache wins over the requested screenId; HandleStart clears it before
            // returning, so each call asks the engine and maps fresh.
            if (_cachedStyles != null)
            {
                return _cachedStyles;
            }

            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            return _interviewMapper.Map(wrapper.Interview.GetScreenStyles(screenId));
        }

        /// <summary>
        /// Gets the active error messages for the interview.
        /// </summary>
        /// <param name="interviewId">The interview id.</param>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>
        /// The messages for the active errors.
        /// </returns>
        public IEnumerable<ErrorMessage> GetErrorMessages(string interviewId, string requestId)
        {
            // Same rule as the styles cache: HandleStart clears it before returning, so the
            // interview's current messages are returned.
            if (_cachedErrorMessages != null)
            {
                return _cachedErrorMessages;
            }

            var wrapper = _dependencyResolver.Resolve<InterviewWrapper>();

            return _interviewMapper.Map(wrapper.Interview.ErrorMessages);
        }

        /// <summary>
        /// Gets the interview result for warming up the mapper.
        /// </summary>
        private static Engine.InterviewResult WarmupInterviewResult
        {
            get
            {
                // This result holds one instance of each nested type on the path Screen, Segment,
                // Group, Paragraph, CategoryList, CategoryGroup, so the warm-up Map call in the
                // constructor walks every one of those nested maps once before the first real
                // screen is mapped.
                return new Engine.InterviewResult()
                {
                    Screen = new Engine.Screen()
                    {
                        Buttons = new List<Engine.Button>() { new Engine.Button() },
                        ActiveSegment = new Engine.Segment()
                        {
                            Groups = new List<Engine.Group>() 
                            { 
                                new Engine.Group()
                                {
                                    // Each list holds a single element so the collection map for
                                    // its element type is exercised; an empty list would let the
                                    // mapper skip that element map.
                                    Paragraphs = new List<Engine.Paragraph>()
                                    {
                                        new Engine.Paragraph()
                                        {
                                            // A CategoryList is given as the content so the map
                                            // through the ParagraphContentBase Include to the
                                            // derived CategoryList map is taken.
                                            Contents = new List<Engine.ParagraphContentBase>()
                                            {
                                                new Engine.CategoryList()
                                                {
                                                    Groups = new List<Engine.CategoryGroup>() 
                                                    { 
                                                        new Engine.CategoryGroup()
                                                        {
                                                            // The category list is left empty, so the Category
                                                            // map itself is not exercised by the warm-up.
                                                            Categories = new List<Engine.Category>()
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }                                     
                                }
                            }
                        }
                    }
                };
            }
        }
    }
}
