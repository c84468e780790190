/*
 * Routes the local interview web endpoints to the interview runner and turns each runner result
 * into an HTTP reply: a rendered screen, an end-of-interview redirect page or an error string.
 * Start and resume calls clear a stored end result. Stop, pause, discard, continue and form posts
 * go through one static lock into HandleUserAction, which switches on the result's status code. A
 * Completed result is kept in a static field, so later user actions return it instead of calling
 * the runner again, until a start or resume clears it. Continue screens also refresh the shared
 * static content served by the Styles and ErrorMessages routes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using Nancy;
using Nancy.Responses;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.TemplateHelpers;
using TordeRia;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Nfield.Interviewing.Extensions;
using Serilog;

namespace Nfield.Capi.Client.Core
{
    public class InterviewModule : NancyModule
    {
        /// <summary>
        /// Composite format template filled in the Completed branch: {0}..{7} take survey, sampling
        /// point, interview, work package flag, end reason, test flag, address and suspended flag,
        /// in that order. The script sends the browser to the end-interview view.
        /// </summary>
        private const string EndInterviewScript = @"<html>
                              <head>
                                <script type='text/javascript'>
                                  window.location = 'http://127.0.0.1:8080/Views/EndInterview.html?SurveyId={0}&SamplingPointId={1}&InterviewId={2}&HasWorkPackage={3}&EndReason={4}&IsTestInterview={5}&AddressId={6}&IsSuspended={7}'
                                </script>
                              </head>
                              <body>
                                <p>...</p>
                              </body>
                            </html>";

        private readonly ICurrentInterviewRepository _currentInterviewRepository;
        private readonly IReferencedFilesRegistryFactory _referencedFilesRegistryFactory;
        private readonly IStateManager _stateManager;
        private readonly IInterviewRunner _interviewRunner;
        private readonly ICurrentInterviewStaticContent _currentInterviewStaticContent;

        private readonly ILogger _log;
        /// <summary>
        /// Form keys with this prefix mark a clicked user button; AnswerFromButtonId strips it and
        /// appends ButtonValueTrailer to build the answer id.
        /// </summary>
        private const string UserButtonStart = "button-user-";
        private const string ButtonValueTrailer = "-button";
        /// <summary>
        /// Static, so one lock is shared by every instance of the module and user actions never run
        /// concurrently.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Static, shared by every instance; a non-null value makes HandleUserAction skip the
        /// runner and reuse this result.
        /// </summary>
        private static InterviewResult _endInterviewResult;

        /// <summary>
        /// Only log is null-checked; the other dependencies are stored as given and first used when
        /// a route runs.
        /// </summary>
        public InterviewModule(ICurrentInterviewRepository currentInterviewRepository,
            IReferencedFilesRegistryFactory referencedFilesRegistryFactory,
            IStateManager stateManager,
            IInterviewRunner interviewRunner,
            ILogger log,
            ICurrentInterviewStaticContent currentInterviewStaticContent)
        {
            Ensure.ArgumentNotNull(log, "log");
            _currentInterviewRepository = currentInterviewRepository;
            _referencedFilesRegistryFactory = referencedFilesRegistryFactory;
            _stateManager = stateManager;
            _interviewRunner = interviewRunner;
            _currentInterviewStaticContent = currentInterviewStaticContent;

            // Log entries written by this module carry the module type as their source context.
            _log = log.ForContext(GetType());
            _log.Debug("Creating module");

            Get["/warmup/{domainId}"] = parameter => (Response) _interviewRunner.WarmUp(GetDomainId(parameter));
            Get["/stopwarmup"] = parameter => (Response)_interviewRunner.StopWarmUp();
            Get["/{surveyId}/load"] = parameter => (Response)_interviewRunner.StartLoadingSurvey(GetSurveyId(parameter));
            // Start and resume clear the stored end result before asking the runner, so the new
            // interview's user actions are not answered with the previous interview's completion.
            // The runner's return value becomes the redirect target.
            Get["/{surveyId}/{interviewerId}/{domainId}/start"] =
                parameter =>
                    ClearEndInterviewResultAndStart(() =>
                        new RedirectResponse(_interviewRunner.StartInterview(GetSurveyId(parameter), GetInterviewerId(parameter), GetDomainId(parameter))));
            Get["/{surveyId}/{interviewerId}/{domainId}/resume"] =
                parameter =>
                    ClearEndInterviewResultAndStart(() =>
                        new RedirectResponse(_interviewRunner.ResumeInterview(GetSurveyId(parameter), GetInterviewerId(parameter), GetDomainId(parameter))));
            // Stop, pause, discard and continue all pass through the lock and the status handling
            // in HandleUserAction; pause is told apart later only by the request path.
            Get["/{surveyId}/{interviewId}/stop"] = parameter => HandleUserActionWithLock(() => _interviewRunner.StopInterview(GetSurveyId(parameter), GetInterviewId(parameter)));
            Get["/{surveyId}/{interviewId}/pause"] = parameter => HandleUserActionWithLock(() => _interviewRunner.PauseInterview(GetSurveyId(parameter), GetInterviewId(parameter)));
            Get["/{surveyId}/{interviewId}/discard"] = parameter => HandleUserActionWithLock(() => _interviewRunner.DiscardInterview(GetSurveyId(parameter), GetInterviewId(parameter)));
            Get["/{surveyId}/{interviewId}"] = parameter => HandleUserActionWithLock(() => _interviewRunner.ContinueInterview(GetSurveyId(parameter), GetInterviewId(parameter)));
            Get["/error/{errorMessage}"] = parameter => (Response)_interviewRunner.ErrorInterview(GetErrorMessage(parameter));

            // The form body is parsed once and used twice, for the button name and for the bound
            // answers. GetButtonName runs before the lock and outside HandleUserAction's try, so a
            // post with no button key fails here.
            Post["/{surveyId}/{interviewerId}"] = parameter =>
            {
                var parameters = RequestHelper.CreateFormData(Request.Body);
                string buttonName = GetButtonName(parameters);
                var data = BindInterviewData(parameters);
                return HandleUserActionWithLock(() => _interviewRunner.Post(buttonName, data));
            };

            Get["/ErrorMessages"] = (parameters) => GetErrorMessages();
            Get["/Styles"] = (parameters) => GetScreenStyles();

            // Adds the no-cache header to every response from this module, so browsers always
            // fetch the current screen.
            After += ctx => ctx.Response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
        }

        /// <summary>
        /// Reads a route value from a DynamicDictionary by key, and falls back to dynamic member
        /// access for any other parameter object. The four helpers below follow the same pattern
        /// with their own key.
        /// </summary>
        private static dynamic GetInterviewerId(dynamic parameter)
        {
            dynamic value;
            return parameter is DynamicDictionary && (parameter as DynamicDictionary).TryGetValue("interviewerId", out value)
                ? value
                : parameter.interviewerId;
        }

        private static dynamic GetInterviewId(dynamic parameter)
        {
            dynamic value;
            return parameter is DynamicDictionary && (parameter as DynamicDictionary).TryGetValue("interviewId", out value)
                ? value
                : parameter.interviewId;
        }

        private static dynamic GetErrorMessage(dynamic parameter)
        {
            dynamic value;
            return parameter is DynamicDictionary && (parameter as DynamicDictionary).TryGetValue("errorMessage", out value)
                ? value
                : parameter.errorMessage;
        }

        private static dynamic GetSurveyId(dynamic parameter)
        {
            dynamic value;
            return parameter is DynamicDictionary && (parameter as DynamicDictionary).TryGetValue("surveyId", out value)
                ? value
                : parameter.surveyId;
        }

        private static dynamic GetDomainId(dynamic parameter)
        {
            dynamic value;
            return parameter is DynamicDictionary && (parameter as DynamicDictionary).TryGetValue("domainId", out value)
                ? value
                : parameter.domainId;
        }

        /// <summary>
        /// Clears the stored end result without taking SyncRoot, then runs the start or resume
        /// call.
        /// </summary>
        private static RedirectResponse ClearEndInterviewResultAndStart(Func<RedirectResponse> method)
        {
            _endInterviewResult = null;
            return method.Invoke();
        }

        /// <summary>
        /// Serves the styles stored by the latest Continue screen in HandleUserAction.
        /// </summary>
        private Response GetScreenStyles()
        {
            _log.Debug("Getting styles");
            var response = (Response)_currentInterviewStaticContent.Styles.ToCssString();
            response.ContentType = "text/css";
            return response;
        }

        private Response GetErrorMessages()
        {
            _log.Debug("Getting error messages");
            _log.Verbose("RequestedUrl is: {0}", Request.Url.ToString());
            var response = (Response)_currentInterviewStaticContent.ErrorMessages.ToJavaScript();
            response.ContentType = "text/javascript";
            response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
            response.Headers["Expires"] = DateTime.UtcNow.AddDays(-1).ToString("R", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            response.Headers["Pragma"] = "no-cache";
            return response;
        }

        /// <summary>
        /// Builds the runner's input from the posted form. screenId stays null when the field is
        /// absent.
        /// </summary>
        private static InterviewData BindInterviewData(NameValueCollection formData)
        {
            string screenId = formData["screenId"];

            int historyOrder;
            // A missing or non-numeric historyOrder becomes 0 rather than failing the post.
            if (!int.TryParse(formData["historyOrder"], out historyOrder))
            {
                historyOrder = 0;
            }

            var answers = ParseAnswers(formData);

            return new InterviewData { Answers = answers, ScreenId = screenId, HistoryOrder = historyOrder };
        }

        /// <summary>
        /// Callers pass only keys that start with UserButtonStart. For "button-user-abc-42" the
        /// remainder is "abc-42", the first dash is at index 3, and the answer becomes id
        /// "abc-button" with value "42". For "button-user-abc" there is no dash, so id is
        /// "abc-button" with no value.
        /// </summary>
        private static Answer AnswerFromButtonId(string buttonId)
        {
            var withoutPrefix = buttonId.Substring(UserButtonStart.Length);
            var valueSeparatorIndex = withoutPrefix.IndexOf('-');
            if (valueSeparatorIndex == -1)
            {
                return new Answer { AnswerId = withoutPrefix + ButtonValueTrailer };
            }

            var answerId = withoutPrefix.Substring(0, valueSeparatorIndex) + ButtonValueTrailer;
            var value = withoutPrefix.Substring(valueSeparatorIndex + 1);
            return new Answer { AnswerId = answerId, Value = value };
        }

        private static IEnumerable<Answer> ParseAnswers(NameValueCollection formData)
        {
            // Keeps keys matching the answer pattern whose values are not blank after trimming, so
            // empty fields send no answer. The value itself is passed on untrimmed.
            var postedAnswers = (from key in formData.AllKeys
                                 where key.Matches("^(answer)\\-(\\w)*") && !string.IsNullOrEmpty(formData[key].Trim())
                                 select new Answer
                                 {
                                     AnswerId = key.SubstringFrom('-'),
                                     Value = formData[key]
                                 }).ToList();

            // Every button-user key, matched case-insensitively, becomes an extra answer appended
            // after the typed answers. The query is deferred and evaluated by AddRange.
            var clickedButton = (from key in formData.AllKeys
                                 where key.StartsWith(UserButtonStart, StringComparison.OrdinalIgnoreCase)
                                 select AnswerFromButtonId(key));
            postedAnswers.AddRange(clickedButton);
            return postedAnswers;
        }

        private static string GetButtonName(NameValueCollection parameters)
        {
            // Takes the first key starting with "button-", which can also be a button-user key.
            // First throws when there is no such key.
            var buttonName = parameters.AllKeys.First(parameter => parameter.StartsWith("button-", StringComparison.OrdinalIgnoreCase));
            return buttonName.SubstringFrom('-');
        }

        private static void SetEndInterviewResult(InterviewResult interviewResult)
        {
            _endInterviewResult = interviewResult;
        }

        /// <summary>
        /// Holds SyncRoot for the whole action, including the runner call and view rendering.
        /// </summary>
        private dynamic HandleUserActionWithLock(Func<InterviewResult> method)
        {
            lock (SyncRoot)
            {
                return HandleUserAction(method);
            }
        }

        private object HandleUserAction(Func<InterviewResult> method)
        {
            // surveyId is read from the repository only for log messages.
            var surveyId = _currentInterviewRepository.SurveyId;
            _log.Verbose("Handling user action for {0}", surveyId);

            var timer = new Stopwatch();
            timer.Start();
            try
            {
                // Get the interview result from the interview runner or use the previous non-null result
                // This is needed because interviews can be ended by a background worker process in this instance of the interview engine
                // In this case the current thread does not know that it should stop the interview
                // Therefore we check this and provide the previous non-null result
                var interviewResult = PreviousEndInterviewResult(_log) ??  method.Invoke();
                // The result is replaced by the one CreateParentingStructure returns, and all
                // checks below use that replacement.
                interviewResult = interviewResult.CreateParentingStructure();
                _log.Debug("Screen created, StatusCode: {0}", interviewResult.Status.StatusCode);

                // A non-empty relocation URL wins over the status code: the reply is the plain
                // text "Redirected", and no screen or end page is produced.
                if (!string.IsNullOrEmpty(interviewResult.Status.RelocationUrl))
                {
                    return "Redirected";
                }

                switch (interviewResult.Status.StatusCode)
                {
                    case InterviewStatusCode.Continue:

                        _log.Debug("HandleUserAction: Continue {0}", surveyId);

                        // See if there are in our platform supported format, images referenced in html or head.
                        _referencedFilesRegistryFactory.CreateReferencedFileRegistry();

                        // The ViewBag and the shared static content below are filled from this
                        // screen.
                        var screen = interviewResult.Screen;

                        // While Channel is currently not available in screen.xml, use constant
                        var viewBag = ViewBag as DynamicDictionary;
                        // Writes the same seven values either through DynamicDictionary.Add or
                        // through dynamic assignment, depending on what ViewBag turns out to be at
                        // runtime.
                        if (viewBag != null)
                        {
                            viewBag.Add("Channel", "CAPI");
                            viewBag.Add("CurrentScreen", screen);
                            viewBag.Add("TextDirection", screen.TextDirection);
                            viewBag.Add("CurrentScreenId", screen.ScreenId);
                            viewBag.Add("ServiceInstanceId", "test");
                            viewBag.Add("ButtonName", interviewResult.ButtonName);
                            viewBag.Add("StartId", interviewResult.StartId);
                        }
                        else
                        {
                            ViewBag.Channel = "CAPI";
                            ViewBag.CurrentScreen = screen;
                            ViewBag.TextDirection = screen.TextDirection;
                            ViewBag.CurrentScreenId = screen.ScreenId;
                            ViewBag.ServiceInstanceId = "test";
                            ViewBag.ButtonName = interviewResult.ButtonName;
                            ViewBag.StartId = interviewResult.StartId;
                        }

                        // Sync data with current (threadsafe)
                        InterviewContextData.Instance.UserTemplate = screen.Template.Trim('/');
                        // UserTemplate, set just above, has leading and trailing slashes removed,
                        // so "/classic/" becomes "classic" before it is reported to the
                        // repository.
                        InterviewContextData.Instance.UserTheme = screen.Theme;
                        _currentInterviewRepository.InformTemplateUsed(InterviewContextData.Instance.DomainId, InterviewContextData.Instance.UserTemplate);
                        // Updating these makes the later ErrorMessages and Styles requests serve
                        // this screen's data.
                        _currentInterviewStaticContent.ErrorMessages = screen.ErrorMessages;
                        _currentInterviewStaticContent.Styles = screen.Styles;

                        _log.Debug("Getting Screen View");
                        // Renders the "Screen" view with the screen as model, after the ViewBag
                        // has been filled.
                        Response response = View["Screen", screen];
                        _log.Debug("Returning Screen View");
                        return response;
                    case InterviewStatusCode.Completed:

                        _log.Debug("HandleUserAction: Completed {0}", surveyId);

                        // The state manager is notified before the result is stored and the end
                        // page is built.
                        _stateManager.OnTransitioning();

                        // Suspended is true only when this request came through the pause route.
                        // It is passed to the format as a bool, so it prints "True" or "False",
                        // while the work package and test flags are lowercased.
                        bool isSuspended = Request.Url.Path.EndsWith("/pause", StringComparison.Ordinal);
                        // From now on, every user action returns this same Completed result and
                        // this end page, until a start or resume route clears it.
                        SetEndInterviewResult(interviewResult);
                        var formatted = string.Format(System.Globalization.CultureInfo.InvariantCulture, EndInterviewScript,
                            _currentInterviewRepository.SurveyId,
                            _currentInterviewRepository.SamplingPointId, 
                            interviewResult.InterviewId, 
                            _currentInterviewRepository.HasWorkPackage.ToString(System.Globalization.CultureInfo.InvariantCulture).ToInvariantLower(), 
                            interviewResult.Status.EndReason, 
                            interviewResult.Status.IsTestInterview.ToString(System.Globalization.CultureInfo.InvariantCulture).ToInvariantLower(), 
                            _currentInterviewRepository.AddressId,
                            isSuspended);

                        return formatted;
                    case InterviewStatusCode.Error:

                        _log.Debug("HandleUserAction: Error {0}", surveyId);

                        // Errors reported by the runner are returned to the browser as plain text
                        // with the status reason.
                        return "Error: " + interviewResult.Status.StatusReason;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the runner, the view or the format, is logged
                // and handed to the runner's error handling, whose result becomes the reply.
                _log.Error("Exception handling user action: {0}", ex);
                return _interviewRunner.ErrorInterview(ex.Message);
            }
            finally
            {
                // Runs on every path, including early returns and exceptions, so each action's
                // duration is logged.
                _log.Debug("Elapsedmillisecond for HandleUserAction is :{0}", timer.ElapsedMilliseconds);
            }
            // Reached only when the status code is not Continue, Completed or Error and there is
            // no relocation URL.
            return null;
        }

        /// <summary>
        /// Returns the stored Completed result, or null when none is stored, and logs when one is
        /// reused.
        /// </summary>
        private static InterviewResult PreviousEndInterviewResult(ILogger log)
        {
            if (_endInterviewResult != null) log.Debug("ENDINTERVIEWRESULT ALREADY CREATED");
            return _endInterviewResult;
        }
    }
}
