/*
 * Serves the interview screens as Nancy routes: warm-up, survey loading, start, resume, stop,
 * pause, continue, posted answers, error display, and the current screen's error messages and
 * styles. Actions that drive an interview pass through a static lock into HandleUserAction. That
 * method asks the interview runner for a result and turns it into a rendered screen view, an
 * end-interview redirect script or an error string. A completed result is cached in a static field
 * and answered for every later action until the next start or resume clears it. Rendering a screen
 * also stores its error messages and styles, which the /ErrorMessages and /Styles routes then
 * return.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.TemplateHelpers;
using TordeRia;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Nfield.Interviewing.Extensions;
using Nancy;
using Nancy.Responses;
using Newtonsoft.Json;
using Serilog;
using StringExtensions = TordeRia.StringExtensions;

namespace Nfield.Capi.Client.Core
{
    public class InterviewModule : NancyModule
    {
        /// <summary>
        /// Static, so every instance of the module shares one lock and only one user action runs at
        /// a time across all requests.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Placeholders {0} to {7} are filled in HandleUserAction's Completed case, so the browser
        /// is sent to the end-interview page with survey, sampling point, interview, work package,
        /// end reason, test flag, address and suspension values in its query string.
        /// </summary>
        private const string EndInterviewScript =
                              @"<html>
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
        private const string UserButtonStart = "button-user-";
        private const string ButtonValueTrailer = "-button";
        /// <summary>
        /// Set when an interview completes and cleared by start and resume. While it is set, every
        /// locked action returns this result instead of calling the runner, so repeated requests
        /// after completion all get the same end page.
        /// </summary>
        private static InterviewResult _endInterviewResult;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        [SuppressMessage("Microsoft.Security", "CA2140:TransparentMethodsMustNotReferenceCriticalCodeFxCopRule")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public InterviewModule(
            ICurrentInterviewRepository currentInterviewRepository,
            IReferencedFilesRegistryFactory referencedFilesRegistryFactory,
            IStateManager stateManager,
            IInterviewRunner interviewRunner,
            ILogger log,
            ICurrentInterviewStaticContent currentInterviewStaticContent)
        {
            // Only the logger is checked here; the other dependencies are stored as given.
            Ensure.ArgumentNotNull(log, "log");
            _currentInterviewRepository = currentInterviewRepository;
            _referencedFilesRegistryFactory = referencedFilesRegistryFactory;
            _stateManager = stateManager;
            _interviewRunner = interviewRunner;
            _currentInterviewStaticContent = currentInterviewStaticContent;
            // Tags every log entry from this module with its type.
            _log = log.ForContext(GetType());
            _log.Debug("Creating module");

            Get["/warmup/{domainId}"] = parameter => _interviewRunner.WarmUp(parameter.domainId);

            Get["/stopwarmup"] = _ => _interviewRunner.StopWarmUp();

            Get["/{surveyId}/load"] = parameter => _interviewRunner.StartLoadingSurvey(parameter.surveyId);

            Get["/{surveyId}/{interviewerId}/{domainId}/start"] =
                parameter => ClearEndInterviewResultAndStart(() => new RedirectResponse(_interviewRunner.StartInterview(parameter.surveyId, parameter.interviewerId, parameter.domainId)));

            Get["/{surveyId}/{interviewerId}/{domainId}/resume"] =
                parameter => ClearEndInterviewResultAndStart(() => new RedirectResponse(_interviewRunner.ResumeInterview(parameter.surveyId, parameter.interviewerId, parameter.domainId)));

            // Stop, pause and continue all share the lock and the cached end result through
            // HandleUserActionWithLock.
            Get["/{surveyId}/{interviewId}/stop"] = 
                _ => HandleUserActionWithLock(() => _interviewRunner.StopInterview(_.surveyId, _.interviewId));


            Get["/{surveyId}/{interviewId}/pause"] = 
                _ => HandleUserActionWithLock(() => _interviewRunner.PauseInterview(_.surveyId, _.interviewId));

            Get["/{surveyId}/{interviewId}"] = 
                _ => HandleUserActionWithLock(() => _interviewRunner.ContinueInterview(_.surveyId, _.interviewId));

            Get["/error/{errorMessage}"] = _ => _interviewRunner.ErrorInterview(_.errorMessage);

            // The route values are not read here: the button and the answers both come from the
            // posted form body. The body is parsed before the lock is taken.
            Post["/{surveyId}/{interviewerId}"] = parameter =>
                {
                    var formData = RequestHelper.CreateFormData(Request.Body);
                    var buttonName = GetButtonName(formData);
                    var data = BindInterviewData(formData);
                    return HandleUserActionWithLock(() => _interviewRunner.Post(buttonName, data));
                };

            Get["/ErrorMessages"] = _ => GetErrorMessages();
            Get["/Styles"] = _ => GetScreenStyles();

            // Runs after every route of this module, so no interview response is cached by the
            // browser.
            After += ctx => ctx.Response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
        }

        /// <summary>
        /// Clears the cached end result before starting, so a new or resumed interview does not get
        /// the previous interview's end page. This call does not take SyncRoot.
        /// </summary>
        private static RedirectResponse ClearEndInterviewResultAndStart(Func<RedirectResponse> method)
        {
            _endInterviewResult = null;
            return method();
        }

        private Response GetScreenStyles()
        {
            _log.Debug("Getting styles");
            // Nancy converts the CSS string into a response, and the content type is then set to
            // CSS.
            var stylesResponse = (Response)_currentInterviewStaticContent.Styles.ToCssString();
            stylesResponse.ContentType = "text/css";
            return stylesResponse;
        }

        private Response GetErrorMessages()
        {
            _log.Debug("Getting error messages");
            _log.Verbose("RequestedUrl is: {0}", Request.Url.ToString());
            var errorMessagesResponse = (Response)_currentInterviewStaticContent.ErrorMessages.ToJavaScript();
            errorMessagesResponse.ContentType = "text/javascript";
            errorMessagesResponse.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
            errorMessagesResponse.Headers["Expires"] = DateTime.UtcNow.AddDays(-1).ToString("R", DateTimeFormatInfo.InvariantInfo);
            errorMessagesResponse.Headers["Pragma"] = "no-cache";

            return errorMessagesResponse;
        }

        private static InterviewData BindInterviewData(NameValueCollection formData)
        {
            var screenId = formData["screenId"];
            int historyOrder;
            // A missing or non-numeric historyOrder becomes 0.
            if (!int.TryParse(formData["historyOrder"], out historyOrder))
            {
                historyOrder = 0;
            }
            var answers = ParseAnswers(formData);
            return new InterviewData
                       {
                           Answers = answers,
                           ScreenId = screenId,
                           HistoryOrder = historyOrder
                       };
        }

        /// <summary>
        /// Expects a key that starts with "button-user-", checked case-insensitively by
        /// ParseAnswers. For example, "button-user-7-abc" leaves "7-abc" after the prefix; the
        /// separator sits at index 1, so AnswerId is "7-button" and Value is "abc". "button-user-7"
        /// has no separator and gives AnswerId "7-button" with no Value.
        /// </summary>
        private static Answer AnswerFromButtonId(string buttonId)
        {
            var afterButtonId = buttonId.Substring(UserButtonStart.Length);
            var separatorIndex = afterButtonId.IndexOf('-');

            if (separatorIndex == -1)
            {
                return new Answer
                {
                    AnswerId = afterButtonId + ButtonValueTrailer
                };
            }

            return new Answer
                {
                    AnswerId = afterButtonId.Substring(0, separatorIndex) + ButtonValueTrailer,
                    Value = afterButtonId.Substring(separatorIndex + 1)
                };
        }

        private static IEnumerable<Answer> ParseAnswers(NameValueCollection formData)
        {
            // Keeps only answer keys matching the pattern whose values are not blank after
            // trimming; the stored Value is the untrimmed form value.
            var standardAnswers =
                from key in formData.AllKeys
                where key.Matches("^(answer)\\-(\\w)*") && !string.IsNullOrEmpty(formData[key].Trim())
                select new Answer { AnswerId = key.SubstringFrom('-'), Value = formData[key] };

            var buttonAnswers =
                from key in formData.AllKeys
                where key.StartsWith(UserButtonStart, StringComparison.OrdinalIgnoreCase)
                select AnswerFromButtonId(key);

            // Standard answers come first, followed by button answers in form key order.
            var result = standardAnswers.ToList();
            result.AddRange(buttonAnswers);
            return result;
        }

        private static string GetButtonName(NameValueCollection parameters)
        {
            // Uses the first form key starting with "button-". First throws
            // InvalidOperationException when no such key is posted.
            var buttonName = parameters.AllKeys.First(parameter => parameter.StartsWith("button-", StringComparison.OrdinalIgnoreCase));
            return buttonName.SubstringFrom('-');
        }

        private dynamic HandleUserActionWithLock(Func<InterviewResult> method)
        {
            lock (SyncRoot)
            {
                return HandleUserAction(method);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Security", "CA2140:TransparentMethodsMustNotReferenceCriticalCodeFxCopRule")]
        private object HandleUserAction(Func<InterviewResult> method)
        {
            // The survey id is read before the action runs and is used only for logging.
            var surveyId = _currentInterviewRepository.SurveyId;
            _log.Verbose("Handling user action for {0}", surveyId);
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                // A cached completed result takes precedence, so the runner is not called again
                // once an interview has ended.
                var interviewResult = PreviousEndInterviewResult(_log) ?? method.Invoke();
                interviewResult = interviewResult.CreateParentingStructure();
                _log.Debug("Screen created, StatusCode: {0}", interviewResult.Status.StatusCode);
                // When the result carries a relocation URL, only the text "Redirected" is returned
                // and no status is handled.
                if (!string.IsNullOrEmpty(interviewResult.Status.RelocationUrl)) return "Redirected";

                switch (interviewResult.Status.StatusCode)
                {
                    case InterviewStatusCode.Success:
                        {
                            _log.Debug("HandleUserAction: Continue {0}", surveyId);
                            // The referenced-file registry is created before the view is rendered.
                            _referencedFilesRegistryFactory.CreateReferencedFileRegistry();
                            
                            var currentScreen = interviewResult.Screen;
                         
                            ViewBag.Channel = "CAPI";
                            ViewBag.CurrentScreen = currentScreen;
                            ViewBag.TextDirection = currentScreen.TextDirection;
                            ViewBag.CurrentScreenId = currentScreen.ScreenId;
                            ViewBag.ServiceInstanceId = "test";
                            ViewBag.ButtonName = interviewResult.ButtonName;
                            ViewBag.StartId = interviewResult.StartId;

                            var interviewContextData = InterviewContextData.Instance;
                            // Leading and trailing slashes are stripped, so "/default/" becomes
                            // "default" before it is reported as the template in use.
                            interviewContextData.UserTemplate = currentScreen.Template.Trim(new []{'/'});
                            interviewContextData.UserTheme = currentScreen.Theme;
                            _currentInterviewRepository.InformTemplateUsed(
                                interviewContextData.DomainId,
                                interviewContextData.UserTemplate);
                            
                            // Stored so that later /ErrorMessages and /Styles requests serve the
                            // values of the screen just rendered.
                            _currentInterviewStaticContent.ErrorMessages = currentScreen.ErrorMessages;
                            _currentInterviewStaticContent.Styles = currentScreen.Styles;

                            _log.Debug("Getting Screen View");
                            
                            var screenView = View["Screen", currentScreen];
                            _log.Debug("Returning Screen View");
                            return screenView;
                        }
                    case InterviewStatusCode.Completed:
                        {
                            _log.Debug("HandleUserAction: Completed {0}", surveyId);
                            _stateManager.OnTransitioning();
                            // A pause that completes the interview is flagged as suspended,
                            // because the request path ends in "/pause".
                            var isInterviewSuspended = Request.Url.Path.EndsWith("/pause", StringComparison.Ordinal);
                           
                            _endInterviewResult = interviewResult;

                            // Both boolean flags are formatted with the invariant culture and then
                            // lower-cased, so they appear as "true" or "false" in the query
                            // string.
                            var endInterviewUrl = string.Format(CultureInfo.InvariantCulture, 
                                EndInterviewScript,
                                _currentInterviewRepository.SurveyId, 
                                _currentInterviewRepository.SamplingPointId, 
                                interviewResult.InterviewId,
                                _currentInterviewRepository.HasWorkPackage.ToString(CultureInfo.InvariantCulture).ToInvariantLower(),
                                interviewResult.Status.EndReason, 
                                interviewResult.Status.IsTestInterview.ToString(CultureInfo.InvariantCulture).ToInvariantLower(),
                                _currentInterviewRepository.AddressId,
                                isInterviewSuspended);

                            return endInterviewUrl;
                        }
                    case InterviewStatusCode.Error:
                        _log.Debug("HandleUserAction: Error {0}", surveyId);
                        return "Error: " + interviewResult.Status.StatusReason;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception handling user action: {0}", ex);
                // Any exception, including one from rendering, is logged and turned into the
                // runner's error result using the exception message.
                return _interviewRunner.ErrorInterview(ex.Message);
            }
            finally
            {
                // Runs on every exit path, so the elapsed time is logged for success, completion,
                // error and exceptions.
                _log.Debug("Elapsedmillisecond for HandleUserAction is :{0}", stopWatch.ElapsedMilliseconds);
            }

            // Reached only when the status code matches none of the handled cases.
            return null;
        }

        private static InterviewResult PreviousEndInterviewResult(ILogger log)
        {
            if (_endInterviewResult != null)
            {
                log.Debug("ENDINTERVIEWRESULT ALREADY CREATED");
            }
            return _endInterviewResult;
        }
    }
}
