/*
 * Drives the interview lifecycle for the client. Every public entry point locks one shared object,
 * so calls are serialized. Start loads the survey and builds an interview, optionally restoring a
 * resume backup. It wraps the interview in an InterviewWrapper, registers that wrapper with the
 * dependency resolver, and returns a URL to redirect to. Continue and button handling later
 * resolve that wrapper, render or advance the interview, map the engine result to contract form,
 * and stamp it with survey and interview ids. Warm-up methods start and stop the view engine cache
 * process. ErrorInterview returns a page that redirects to the end-interview view.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Globalization;

    using Model;
    using Repositories;
    using ClientData;
    using TemplateHelpers;
    using Utilities;

    using AutoMapper;

    using Contracts = TordeRia.Nfield.Interviewing.Contracts;

    using TordeRia;
    using TordeRia.Counters;
    using TordeRia.DependencyInjection;
    using TordeRia.Logging;
    using TordeRia.Nfield;
    using TordeRia.Nfield.InterviewEngine;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.Quota;

    using Serilog;

    [Binding(typeof(IInterviewRunner), Behavior = BindingBehavior.Singleton)]
    internal partial class InterviewRunner : IInterviewRunner
    {
        /// <summary>
        /// Each of the eight public methods locks this object, so no two of them run at the same
        /// time on one instance. The private helpers run only inside these locks.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly IInterviewFactory _interviewFactory;
        private readonly ISurveyRegistry _surveyRegistry;

        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly ITemplateViewEngineCacheGenerator _templateViewEngineCacheGenerator;

        private readonly IInterviewMapper _interviewMapper;
        private readonly IDependencyResolver _dependencyResolver;

        private readonly ILogger _log;

        public InterviewRunner(ISurveyRegistry surveyRegistry, 
            ITemplateViewEngineCacheGenerator templateViewEngineCacheGenerator, ILogger log, ICurrentInterviewRepository currentInterviewRepository,
            IDependencyResolver dependencyResolver, IInterviewFactory interviewFactory, IInterviewMapper interviewMapper)
        {
            this._surveyRegistry = surveyRegistry;

            this._templateViewEngineCacheGenerator = templateViewEngineCacheGenerator;
            this._currentInterviewRepository = currentInterviewRepository;

            this._dependencyResolver = dependencyResolver;
            this._interviewFactory = interviewFactory;
            this._interviewMapper = interviewMapper;

            // Each log entry is tagged with this class as its source context.
            this._log = log.ForContext(this.GetType());
        }

        public string StartLoadingSurvey(string surveyId)
        {
            lock (this._syncRoot)
            {
                // The returned task is not awaited, so this method returns at once while loading
                // carries on. A later Start fetches the survey from the same registry with the
                // same arguments.
                this._surveyRegistry.GetSurveyAsync(surveyId, 0L);
                return "Started loading survey...";
            }
        }

        public string WarmUp(string domainId)
        {
            lock (this._syncRoot)
            {
                this._templateViewEngineCacheGenerator.StartCacheProcess(domainId);
                this._log.Verbose("View engine warmup/cache process started for domain {0}...", domainId);
                return "View engine cache process started...";
            }
        }

        public string StopWarmUp()
        {
            lock (this._syncRoot)
            {
                this._templateViewEngineCacheGenerator.StopCacheProcess();
                this._log.Verbose("View engine warmup/cache process is stopped...");
                return "View engine cache process stopped...";
            }
        }

        public string StartInterview(string surveyId, string interviewerId, string domainId)
        {
            lock (this._syncRoot)
            {
                return this.Start(surveyId, interviewerId, domainId, false);
            }
        }

        public string ResumeInterview(string surveyId, string interviewerId, string domainId)
        {
            lock (this._syncRoot)
            {
                return this.Start(surveyId, interviewerId, domainId, true);
            }
        }

        public Contracts.Data.InterviewResult ContinueInterview(string surveyId, string interviewId)
        {
            lock (this._syncRoot)
            {
                this._log.WithCustomProperty("SurveyId", surveyId)
                    .WithCustomProperty("InterviewId", interviewId)
                    .Debug("Continue interview");
                return this.Continue(surveyId, interviewId);
            }
        }
        
        public string ErrorInterview(string errorMessage)
        {
            lock (this._syncRoot)
            {
                // Doubled braces escape the JavaScript braces for String.Format. Placeholders 0 to
                // 8 are filled from the repository and the message. EndReason is fixed at 20 and
                // IsSuspended at false. Booleans are lowercased, so True becomes "true". The
                // redirect fires after 2000 ms.
                return String.Format(CultureInfo.InvariantCulture, @"<html>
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
            </html>", _currentInterviewRepository.SurveyId, _currentInterviewRepository.SamplingPointId, _currentInterviewRepository.InterviewId, _currentInterviewRepository.HasWorkPackage.ToString(CultureInfo.InvariantCulture).ToInvariantLower(), 20, _currentInterviewRepository.IsTest.ToString(CultureInfo.InvariantCulture).ToInvariantLower(), _currentInterviewRepository.AddressId, false, errorMessage);   
            }
        }

        public Contracts.Data.InterviewResult Post(string buttonName, Contracts.Data.InterviewData data)
        {
            lock (this._syncRoot)
            {
                this._log.WithCustomProperty("ButtonName", buttonName).Debug("Post - button");
                return this.HandleButton(buttonName, data);
            }
        }

        /// <summary>
        /// Returns the interview URL on success and the error URL on any exception. The redirect
        /// target is logged either way.
        /// </summary>
        private string Start(string surveyId, string interviewerId, string domainId, bool isInterviewingResuming)
        {
            string result;
            try
            {
                // Any running view engine cache process is stopped before the survey is loaded and
                // the interview created.
                this._templateViewEngineCacheGenerator.StopCacheProcess();
                // The interview id is taken from the repository, not generated here.
                string interviewId = this._currentInterviewRepository.InterviewId;
                _log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("InterviewId", interviewId)
                        .Debug("Starting interview");
                // Result blocks until the survey is loaded. A failure surfaces as an
                // AggregateException wrapping the real exception, which is why the catch prefers
                // the inner message.
                ISurvey survey = this._surveyRegistry.GetSurveyAsync(surveyId, 0L).Result;
                // A test interview in the repository makes this a proxy interview; otherwise it is
                // a standard one.
                IInterview interview = this._interviewFactory.CreateNew(domainId, survey,
                        this._currentInterviewRepository.IsTest
                                              ? SurveyLinkType.ProxyInterview
                                              : SurveyLinkType.Standard, interviewId, interviewerId);

                if (isInterviewingResuming)
                {
                    // Wait blocks until the resume backup has been restored into the new
                    // interview. The survey's ETag is passed along with it.
                    interview.RestoreAsync(
                            InterviewRestoreStrategy.ResumeBackup,
                            InterviewRestorePurpose.InInterview,
                            survey.ETag).Wait();
                }

                var interviewWrapper = new InterviewWrapper { Interview = interview };

                // Continue and the button handlers resolve this wrapper. Start must therefore
                // succeed before either of them is called.
                this._dependencyResolver.AddBindings(new InstanceBinder<InterviewWrapper>(interviewWrapper));

                // The domain is recorded in the process-wide context as well.
                InterviewContextData.Instance.DomainId = domainId;

                _log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("InterviewId", interviewId)
                        .Debug("Created interview");
                // For example, survey S1 and interview I9 give the interview URL followed by
                // "/S1/I9".
                result = "{0}/{1}/{2}".FormatInvariant(ScreensUrls.InterviewUrl, surveyId, interviewId);
            }
            catch (Exception ex)
            {
                // For example, an AggregateException wrapping an error gives the inner error's
                // message. Without an inner exception, the exception's own message is used, and it
                // becomes the last path segment of the error URL.
                var errorMessage = ex.InnerException?.Message ?? ex.Message;
                _log.WithCustomProperty("SurveyId", surveyId)
                    .Debug(ex, "Exception while loading survey");
                result = "{0}/{1}".FormatInvariant(ScreensUrls.ErrorUrl, errorMessage);
            }

            _log.WithCustomProperty("SurveyId", surveyId).WithCustomProperty("Location", result)
                    .Debug("Redirect to location");

            return result;
        }

        private Contracts.Data.InterviewResult Continue(string surveyId, string interviewId)
        {
            // Resolves the wrapper registered by Start, so it returns the interview created by the
            // most recent Start.
            var interviewWrapper = this._dependencyResolver.Resolve<InterviewWrapper>();

            _log.Debug("Calling RenderCurrentScreen on Interview");
            // Rendering sits outside the try, so only mapping failures are logged here. Rendering
            // exceptions propagate without this log entry.
            InterviewResult result = interviewWrapper.Interview.RenderCurrentScreen();
            try
            {
                this._log.Debug("Mapping EngineResult to Contract");

                Contracts.Data.InterviewResult resultContract = this._interviewMapper.Map(result);

                this._log.Debug("Interview started, first screen created");
                resultContract.SurveyId = surveyId;
                resultContract.InterviewId = interviewId;
                return resultContract;
            }
            catch (Exception ex)
            {
                this._log.Error(ex, "Exception while mapping");
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Maps the posted contract data to engine data, runs the given interview operation on it,
        /// and maps the result back. The ids come from the wrapped interview rather than from the
        /// request.
        /// </summary>
        private Contracts.Data.InterviewResult HandleButton(
            Contracts.Data.InterviewData interviewData,
            InterviewWrapper wrapper,
            Func<InterviewData, InterviewResult> method)
        {
            InterviewData data = this._interviewMapper.Map(interviewData);

            InterviewResult result = method.Invoke(data);

            Contracts.Data.InterviewResult resultContract = this._interviewMapper.Map(result);
            resultContract.SurveyId = wrapper.Interview.Survey.Id;
            resultContract.InterviewId = wrapper.Interview.InterviewId;
            return resultContract;
        }
    }
}
