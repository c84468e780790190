/*
 * Handles interview page requests from the web view as an EmbedIO Web API controller. GET with a
 * start or resume operation redirects to the URL the interview runner returns. The stop, pause,
 * discard and continue actions, and POST, run the runner through HandleUserActionWithLock. POST
 * first reads the pressed button and the answers from the form. That method serialises calls on a
 * static lock and turns the InterviewResult into HTML: a Razor screen rendered through Nancy's
 * view engine, a script page that redirects to the end-of-interview view, or error text. A
 * completed result is kept statically and replayed by later actions until start or resume clears
 * it.
 */
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Nancy;
using Nancy.Responses;
using Nancy.ViewEngines.Razor;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Interviewing;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.TemplateHelpers;
using TordeRia;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Nfield.Interviewing.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nancy.ViewEngines;

#nullable enable

namespace Nfield.Capi.Client.Maui.Server.EmbedIO;

internal class InterviewingWebApiController : WebApiController
{
    /// <summary>
    /// Key paired with the token by FakeRenderContext.GetCsrfToken.
    /// </summary>
    private const string DEFAULT_CSRF_KEY = "NCSRF";
    private readonly IInterviewRunner _interviewRunner;
    /// <summary>
    /// Form keys with this prefix carry a button answer; AnswerFromButtonId parses them.
    /// </summary>
    private const string UserButtonStart = "button-user-";
    /// <summary>
    /// Appended to the id parsed from a user button key to form its answer id.
    /// </summary>
    private const string ButtonValueTrailer = "-button";

    private readonly ICurrentInterviewRepository _currentInterviewRepository;
    private readonly IReferencedFilesRegistryFactory _referencedFilesRegistryFactory;
    private readonly IStateManager _stateManager;

    private readonly IViewLocator _viewLocator;
    private readonly ICurrentInterviewStaticContent _currentInterviewStaticContent;
    private readonly ILogger _logger;
    private readonly RazorViewEngine _razorViewEngine;

    private readonly IRenderContext _renderContext;
        /// <summary>
        /// Static, so one lock is shared by every controller instance and user actions run one at a
        /// time.
        /// </summary>
        private static readonly object SyncRoot = new();
    /// <summary>
    /// Shared by all instances; while set, HandleUserAction returns it instead of calling the
    /// runner.
    /// </summary>
    private static InterviewResult? _endInterviewResult = null;

    /// <summary>
    /// Called on start and resume so a new interview is not answered with the previous interview's
    /// end result.
    /// </summary>
    public static void ClearEndInterview()
    {
        _endInterviewResult = null;
    }

    public InterviewingWebApiController(IInterviewRunner interviewRunner,
        ICurrentInterviewRepository currentInterviewRepository,
        IReferencedFilesRegistryFactory referencedFilesRegistryFactory,
        ICurrentInterviewStaticContent currentInterviewStaticContent,
            IViewLocator viewLocator,
        IStateManager stateManager,
        ILogger logger)
    {
        _interviewRunner = interviewRunner;
        _currentInterviewRepository = currentInterviewRepository;
        _referencedFilesRegistryFactory = referencedFilesRegistryFactory;
        _currentInterviewStaticContent = currentInterviewStaticContent;
        _viewLocator = viewLocator;
        _stateManager = stateManager;
        _logger = logger;
        // The Razor engine and the render context are created for each controller instance rather
        // than injected.
        _razorViewEngine = new RazorViewEngine(new DefaultRazorConfiguration());
        _renderContext = new FakeRenderContext(_viewLocator);
    }

    [Route(HttpVerbs.Get, "/")]
    public Task Get()
    {
        try
        {
            var response = string.Empty;
            // Without an operation parameter, the request continues the current interview.
            if (HttpContext.Route.ContainsKey("operation"))
            {
                var operation = HttpContext.Route["operation"];
                // Matched case-insensitively, so Stop and stop behave the same.
                switch (operation.ToLowerInvariant())
                {
                    case "start":
                        ClearEndInterview();
                        // Start and resume only redirect; they bypass the lock and the HTML
                        // rendering.
                        HttpContext.Redirect(_interviewRunner.StartInterview(
                            HttpContext.Route["surveyId"],
                            HttpContext.Route["interviewerId"],
                            HttpContext.Route["domainId"]));
                        return Task.CompletedTask;
                    case "resume":
                        ClearEndInterview();
                        HttpContext.Redirect(_interviewRunner.ResumeInterview(
                            HttpContext.Route["surveyId"],
                            HttpContext.Route["interviewerId"],
                            HttpContext.Route["domainId"]));
                        return Task.CompletedTask;
                    case "stop":
                        response = HandleUserActionWithLock(() => _interviewRunner.StopInterview(
                            HttpContext.Route["surveyId"],
                            HttpContext.Route["interviewId"]), HttpContext.Request);
                        break;
                    case "pause":
                        response = HandleUserActionWithLock(() => _interviewRunner.PauseInterview(
                            HttpContext.Route["surveyId"],
                            HttpContext.Route["interviewId"]), HttpContext.Request);
                        break;
                    case "discard":
                        response = HandleUserActionWithLock(() => _interviewRunner.DiscardInterview(
                            HttpContext.Route["surveyId"],
                            HttpContext.Route["interviewId"]), HttpContext.Request);
                        break;
                    default:
                        // The catch below turns an unknown operation into a 500 page.
                        throw new EmbedIOInternalErrorException(
                            $"{operation} operation not defined for interviews.");
                }
            }
            else
            {
                response = HandleUserActionWithLock(() => _interviewRunner.ContinueInterview(
                    HttpContext.Route["surveyId"],
                    HttpContext.Route["interviewId"]), HttpContext.Request);
            }

            // Stop, pause, discard and continue all reply with the text produced by
            // HandleUserAction.
            ResponseHelper.FillResponse(HttpContext.Response, 200, response, "text/html");
        }
        catch (Exception ex)
        {
            _logger.Error(@"Internal server error.", ex);
            var response = HttpContext.Response;
            ResponseHelper.FillSimplePageResponse(response, 500, "Internal server error.", ex.Message);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// HandleUserAction fills this on completion. The eight placeholders are, in order: survey,
    /// sampling point, interview id, work package flag, end reason, test flag, address id and
    /// suspension flag. The page only redirects the browser by script.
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

    [Route(HttpVerbs.Post, "/")]
    public Task Post([FormData] NameValueCollection formData)
    {
        // If no form key starts with button-, First throws, and Post has no catch of its own.
        var buttonPressed = GetButtonName(formData);
        var currentScreenInterviewData = BindInterviewData(formData);
        var result = HandleUserActionWithLock(
            () => _interviewRunner.Post(buttonPressed, currentScreenInterviewData), HttpContext.Request);
        ResponseHelper.FillResponse(HttpContext.Response, 200, result, "text/html");

        return Task.CompletedTask;
    }

    protected override void OnBeforeHandler()
    {
        base.OnBeforeHandler();
        Console.WriteLine(@"");
    }

        /// <summary>
        /// SyncRoot is held for the whole action, including screen rendering, so two requests never
        /// run the runner or touch the stored end result at the same time.
        /// </summary>
        private string HandleUserActionWithLock(Func<InterviewResult> method, IHttpRequest request)
        {
            lock (SyncRoot)
            {
                return HandleUserAction(method, request);
            }
        }

    private string HandleUserAction(Func<InterviewResult> method, IHttpRequest request)
    {
        var surveyId = _currentInterviewRepository.SurveyId;
        _logger.Verbose("Handling user action for {0}", surveyId);

        var stopwatch = new Stopwatch();
        stopwatch.Start();
        try
        {
            // A stored end result short-circuits the call: method is not invoked, and the stored
            // completion goes through the Completed branch again.
            var result = PreviousEndInterviewResult() ?? method();
            result = result.CreateParentingStructure();
            _logger.Debug("Screen created, StatusCode: {0}", result.Status.StatusCode);

            // A relocation URL takes precedence over the status code, and the caller then sends
            // the literal text Redirected.
            if (!string.IsNullOrEmpty(result.Status.RelocationUrl))
            {
                return "Redirected";
            }

            switch (result.Status.StatusCode)
            {
                case InterviewStatusCode.Continue:
                    _logger.Debug("HandleUserAction: Continue {0}", surveyId);
                    // A new referenced-file registry is created for each rendered screen.
                    _referencedFilesRegistryFactory.CreateReferencedFileRegistry();
                    var screen = result.Screen;

                    // Slashes are trimmed from both ends, so /Default/ becomes Default, before the
                    // template is recorded for the domain.
                    InterviewContextData.Instance.UserTemplate = screen.Template.Trim(new[] { '/' });
                    InterviewContextData.Instance.UserTheme = screen.Theme;
                    _currentInterviewRepository.InformTemplateUsed(
                        InterviewContextData.Instance.DomainId,
                        InterviewContextData.Instance.UserTemplate!);
                    _currentInterviewStaticContent.ErrorMessages = screen.ErrorMessages;
                    _currentInterviewStaticContent.Styles = screen.Styles;


                    try
                    {
                        _logger.Debug("Getting Screen View");

                        var viewLocationResult = _viewLocator.LocateView("views/Interview/Screen",null);
                        var view = _razorViewEngine.RenderView(viewLocationResult, screen, _renderContext);

                        _logger.Debug("Returning Screen View");

                        // ReadContents fills the view bag before it runs the view's content
                        // writer.
                        return ReadContents(view.Contents, result, screen);
                    }
                    catch (Exception ex)
                    {
                        // Rendering failures are returned as text with the stack trace and do not
                        // reach the outer catch.
                        return "Error: " + ex.Message + "\r\n" + ex.StackTrace;
                    }

                case InterviewStatusCode.Completed:
                    _logger.Debug("HandleUserAction: Completed {0}", surveyId);
                    _stateManager.OnTransitioning();

                    // The interview counts as suspended only when the request path ends in /pause,
                    // compared case-sensitively.
                    bool isSuspended = request.Url.AbsolutePath.EndsWith("/pause", StringComparison.Ordinal);

                    // Stored before the page is built, so later actions replay this completion
                    // until the next start or resume.
                    SetEndInterviewResult(result);

                    // HasWorkPackage and IsTestInterview are lower-cased for the query string, so
                    // True becomes true.
                    return string.Format(CultureInfo.InvariantCulture, EndInterviewScript,
                        _currentInterviewRepository.SurveyId,
                        _currentInterviewRepository.SamplingPointId,
                        result.InterviewId,
                        _currentInterviewRepository.HasWorkPackage.ToString(CultureInfo.InvariantCulture).ToInvariantLower(),
                        result.Status.EndReason,
                        result.Status.IsTestInterview.ToString(CultureInfo.InvariantCulture).ToInvariantLower(),
                        _currentInterviewRepository.AddressId,
                        isSuspended);

                case InterviewStatusCode.Error:
                    _logger.Debug("HandleUserAction: Error {0}", surveyId);
                    return @"Error: " + result.Status.StatusReason;

                default:
                    return null!;
            }
        }
        catch (Exception exception)
        {
            // Exceptions from the runner or from processing turn into the text ErrorInterview
            // returns for the message.
            _logger.Error("Exception handling user action: {0}", exception);
            return _interviewRunner.ErrorInterview(exception.Message);
        }
        finally
        {
            // Runs on every exit path, so the elapsed time is logged for early returns and
            // exceptions too.
            _logger.Debug("Elapsedmillisecond for HandleUserAction is :{0}", stopwatch.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// Caches nothing: the factory runs on every lookup of a view.
    /// </summary>
    public class FakeViewCache : IViewCache
    {
        public TCompiledView GetOrAdd<TCompiledView>(
            ViewLocationResult viewLocationResult,
            Func<ViewLocationResult, TCompiledView> valueFactory)
        {
            return valueFactory(viewLocationResult);
        }
    }

    private void FillViewBag(InterviewResult result, Screen screen)
    {
        // The view bag is filled only if it can be used as a string-keyed dictionary; otherwise no
        // values are set.
        var dynamicBag = _renderContext.Context.ViewBag as IDictionary<string, object>;
        if (dynamicBag != null)
        {
            dynamicBag["Channel"] = "CAPI";
            dynamicBag["CurrentScreen"] = screen;
            dynamicBag["TextDirection"] = screen.TextDirection;
            dynamicBag["CurrentScreenId"] = screen.ScreenId;
            dynamicBag["ServiceInstanceId"] = result.Status.IsTestInterview ? "test" : "production";
            dynamicBag["ButtonName"] = result.ButtonName;
            dynamicBag["StartId"] = result.StartId;
            dynamicBag["Title"] = "NField Interview";
            dynamicBag["Zoom"] = "1.0";
            dynamicBag["Columns"] = "1";
        }
        DynamicDictionary.Create(dynamicBag);
    }

    /// <summary>
    /// Writes the view's content into memory and returns it as text read by a StreamReader.
    /// </summary>
    private string ReadContents(Action<Stream> contents, InterviewResult result, Screen screen)
    {
        FillViewBag(result, screen);
        var stream = new MemoryStream();

        try
        {
            contents(stream);
            stream.Position = 0;
            using (var reader = new StreamReader(stream))
            {
                // The reader now owns and disposes the stream; clearing the variable keeps the
                // finally block from disposing it a second time. If contents throws first, finally
                // disposes the stream.
                stream = null;
                var text = reader.ReadToEnd();
                return text;
            }
        }
        finally
        {
            if (stream != null)
            {
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// Takes the first form key that starts with button-, in any case; the button name is the part
    /// that SubstringFrom returns after the dash.
    /// </summary>
    private static string GetButtonName(NameValueCollection parameters)
    {
        return parameters.AllKeys
            .First(parameter => parameter.StartsWith("button-", StringComparison.OrdinalIgnoreCase))
            .SubstringFrom('-');
    }

    private static InterviewData BindInterviewData(NameValueCollection formData)
    {
        var screenId = formData["screenId"];
        // A missing or non-numeric historyOrder becomes 0.
        if (!int.TryParse(formData["historyOrder"], out var historyOrder))
        {
            historyOrder = 0;
        }

        var answers = ParseAnswers(formData);
        return new InterviewData {Answers = answers, ScreenId = screenId, HistoryOrder = historyOrder};
    }

    private static IEnumerable<Answer> ParseAnswers(NameValueCollection formData)
    {
        // Keys starting with answer- that have a non-blank value become answers keyed by the part
        // after the dash; blank answers are dropped.
        var answers = formData.AllKeys
            .Where(key => key.Matches(@"^(answer)\-(\w)*") && !string.IsNullOrEmpty(formData[key].Trim()))
            .Select(key => new Answer {AnswerId = key.SubstringFrom('-'), Value = formData[key]}).ToList();
        // Button keys are added even without a form value, since the answer is parsed from the key
        // itself.
        var buttonIds = formData.AllKeys.Where(key => key.StartsWith(UserButtonStart, StringComparison.OrdinalIgnoreCase))
            .Select(AnswerFromButtonId);
        answers.AddRange(buttonIds);
        return answers;
    }

    private static Answer AnswerFromButtonId(string buttonId)
    {
        // Strips button-user- and splits at the first dash. button-user-q1-yes gives AnswerId
        // q1-button and Value yes, while button-user-q1 gives AnswerId q1-button with no value.
        var response = buttonId.Substring(UserButtonStart.Length);
        var splitPosition = response.IndexOf('-');
        return splitPosition == -1 ?
            new Answer { AnswerId = response + ButtonValueTrailer } :
            new Answer { AnswerId = response.Substring(0, splitPosition) + ButtonValueTrailer, Value = response.Substring(splitPosition + 1) };
    }


    private InterviewResult? PreviousEndInterviewResult()
    {
        if (_endInterviewResult != null)
        {
            _logger.Debug("ENDINTERVIEWRESULT ALREADY CREATED");
        }

        return _endInterviewResult;
    }

    private static void SetEndInterviewResult(InterviewResult interviewResult)
    {
        _endInterviewResult = interviewResult;
    }

    /// <summary>
    /// Gives the Razor engine a NancyContext, view lookup and a CSRF token; HtmlEncode and
    /// ParsePath throw NotSupportedException.
    /// </summary>
    public class FakeRenderContext : IRenderContext
    {
        private readonly IViewLocator _viewLocator;
        private readonly NancyContext _nancyContext;
        /// <summary>
        /// Static, so every render context in the process hands out the same random token.
        /// </summary>
        private static readonly string _tokenString = Guid.NewGuid().ToString();

        public FakeRenderContext(IViewLocator viewLocator)
        {
            _nancyContext = new NancyContext();
            _viewLocator = viewLocator;
        }

        public NancyContext Context => _nancyContext;
        /// <summary>
        /// Each access returns a new non-caching view cache.
        /// </summary>
        public IViewCache ViewCache => new FakeViewCache();

        public KeyValuePair<string, string> GetCsrfToken()
        {
            return new KeyValuePair<string, string>(DEFAULT_CSRF_KEY, _tokenString);
        }

        public string HtmlEncode(string input)
        {
            throw new NotSupportedException();
        }

        public ViewLocationResult LocateView(string viewName, dynamic model)
        {
            // The model argument is ignored; lookup uses the stored NancyContext.
            return _viewLocator.LocateView(viewName, _nancyContext);
        }

        public string ParsePath(string input)
        {
            throw new NotSupportedException();
        }
    }
}
