/*
 * Runs interview screens over HTTP. GET routes start, resume, stop, pause or discard an interview,
 * or continue it; POST submits a screen's answers together with the pressed button. Every action
 * except start and resume passes through one process-wide lock into HandleUserAction. That method
 * turns the runner's InterviewResult into a rendered Razor screen, an end-of-interview redirect
 * page or an error text. Once an interview ends, its result is kept in a static field and replayed
 * for every later action until a start or resume clears it. Rendering goes through Nancy's Razor
 * engine with a minimal render context built here.
 */
namespace Nfield.Capi.Client.Forms.Server.EmbedIO
{
  using System;
  using System.Collections.Specialized;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using Nancy;
  using Nancy.ViewEngines;
  using global::EmbedIO;
  using global::EmbedIO.Routing;
  using global::EmbedIO.WebApi;
  using TordeRia;
  using TordeRia.Nfield.Interviewing.Contracts.Data;
  using TordeRia.Nfield.Interviewing.Extensions;
  using Core.Interviewing;
  using Core.Repositories;
  using Core.TemplateHelpers;
  using Serilog;
  using System.Diagnostics;
  using Nfield.Capi.Client.Core;
  using Nancy.ViewEngines.Razor;
  using System.Globalization;

  internal class InterviewingWebApiController : WebApiController
  {
    private const string DEFAULT_CSRF_KEY = "NCSRF";
    /// <summary>
    /// Shared by all controller instances; it holds the result of the interview that last reached
    /// End, or null.
    /// </summary>
    private static InterviewResult _endInterviewResult;
    /// <summary>
    /// Guards HandleUserAction so that only one interview action runs at a time across all
    /// requests.
    /// </summary>
    private static readonly object SyncRoot = new object();
    private const string UserButtonStart = "button-user-";
    private const string ButtonValueTrailer = "-button";
    /// <summary>
    /// Filled by string.Format in HandleUserAction with, in order: survey, sampling point,
    /// interview id, work package flag, end reason, test flag, address and suspension flag.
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

    private readonly IInterviewRunner _interviewRunner;
    private readonly ICurrentInterviewRepository _currentInterviewRepository;
    private readonly IReferencedFilesRegistryFactory _referencedFilesRegistryFactory;
    private readonly IStateManager _stateManager;
    private readonly IViewLocator _viewLocator;
    private readonly ICurrentInterviewStaticContent _currentInterviewStaticContent;
    private readonly ILogger _logger;
    private readonly RazorViewEngine _razorViewEngine;
    private readonly IRenderContext _renderContext;

    /// <summary>
    /// Called when an interview starts or resumes, so the next action calls the runner instead of
    /// replaying the ended interview's result.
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
      _razorViewEngine = new RazorViewEngine(new DefaultRazorConfiguration());
      // One render context per controller is reused for every screen, so its view bag is
      // overwritten on each render.
      _renderContext = new FakeRenderContext(_viewLocator);
    }

    [Route(HttpVerbs.Get, "/")]
    public Task Get()
    {
      try
      {
        string content = string.Empty;

        // For init: /Interview/start/{surveyId}/{interviewerId}/{domainId}
        // For other commands /Interview/command/{surveyId}/{interviewId}
        if (HttpContext.Route.ContainsKey("operation"))
        {
          string operation = HttpContext.Route["operation"];

          switch (operation.ToLowerInvariant())
          {
            case "start":
              ClearEndInterview();
              // The runner returns the URL to redirect to. No lock is taken and no body is
              // written.
              HttpContext.Redirect(_interviewRunner.StartInterview(HttpContext.Route["surveyId"], HttpContext.Route["interviewerId"], HttpContext.Route["domainId"]));
              return Task.CompletedTask;
            case "resume":
              ClearEndInterview();
              HttpContext.Redirect(_interviewRunner.ResumeInterview(HttpContext.Route["surveyId"], HttpContext.Route["interviewerId"], HttpContext.Route["domainId"]));
              return Task.CompletedTask;
            case "stop":
              content = HandleUserActionWithLock(() => _interviewRunner.StopInterview(HttpContext.Route["surveyId"], HttpContext.Route["interviewId"]), HttpContext.Request);
              break;
            case "pause":
              content = HandleUserActionWithLock(() => _interviewRunner.PauseInterview(HttpContext.Route["surveyId"], HttpContext.Route["interviewId"]), HttpContext.Request);
              break;
            case "discard":
              content = HandleUserActionWithLock(() => _interviewRunner.DiscardInterview(HttpContext.Route["surveyId"], HttpContext.Route["interviewId"]), HttpContext.Request);
              break;
            default:
              // Caught below and answered with a 500 page that names the unknown operation.
              throw new EmbedIOInternalErrorException($"{operation} operation not defined for interviews.");
          }
        }
        else
        {
          // A route without an operation continues the current interview.
          content = HandleUserActionWithLock(() => _interviewRunner.ContinueInterview(HttpContext.Route["surveyId"], HttpContext.Route["interviewId"]), HttpContext.Request);
        }

        // Whatever HandleUserAction returned goes out as a 200 HTML body, including "Redirected"
        // or an error text.
        ResponseHelper.FillResponse(HttpContext.Response, 200, content, "text/html");
      }
      catch (Exception ex)
      {
        // Exceptions from start, resume or operation dispatch land here. Those raised inside the
        // locked actions are already caught in HandleUserAction.
        _logger.Error(@"Internal server error.", ex);
        ResponseHelper.FillSimplePageResponse(HttpContext.Response, 500, @"Internal server error.", ex.Message);
      }

      return Task.CompletedTask;
    }

    [Route(HttpVerbs.Post, "/")]
    public Task Post([FormData] NameValueCollection formData)
    {
      // The pressed button names the action, and the other form fields become the answers; both
      // read the same form.
      string actionNameData = GetButtonName(formData);
      InterviewData interviewData = BindInterviewData(formData);

      // Unlike Get, this method has no catch, so an exception from GetButtonName or
      // BindInterviewData leaves it.
      var result = HandleUserActionWithLock(() => _interviewRunner.Post(actionNameData, interviewData), HttpContext.Request);

      ResponseHelper.FillResponse(HttpContext.Response, 200, result, "text/html");

      return Task.CompletedTask;
    }

    protected override void OnBeforeHandler()
    {
      base.OnBeforeHandler();

      Console.WriteLine("");
    }

    /// <summary>
    /// Serializes actions, so the static end result and the screen state set in HandleUserAction
    /// are touched by one request at a time.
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
      var sw = new Stopwatch();
      sw.Start();

      try
      {
        // A stored end result bypasses the runner. After an interview ends, a further stop, post
        // or continue gets the same end page back without calling the runner again.
        InterviewResult result = PreviousEndInterviewResult() ?? method();
        result = result.CreateParentingStructure();

        _logger.Debug("Screen created, StatusCode: {0}", result.Status.StatusCode);

        // A non-empty relocation URL takes precedence over the status code: only the text
        // "Redirected" is returned and nothing is rendered.
        if (!string.IsNullOrEmpty(result.Status.RelocationUrl))
        {
          return "Redirected";
        }

        switch (result.Status.StatusCode)
        {
          case InterviewStatusCode.Continue:
            _logger.Debug("HandleUserAction: Continue {0}", surveyId);

            // A referenced-file registry is created for each Continue screen.
            _referencedFilesRegistryFactory.CreateReferencedFileRegistry();

            Screen screen = result.Screen;
            // Slashes at both ends are trimmed, so a template "/custom/" is stored as "custom".
            InterviewContextData.Instance.UserTemplate = screen.Template.Trim('/');
            InterviewContextData.Instance.UserTheme = screen.Theme;

            _currentInterviewRepository.InformTemplateUsed(InterviewContextData.Instance.DomainId,
                                                           InterviewContextData.Instance.UserTemplate);

            _currentInterviewStaticContent.ErrorMessages = screen.ErrorMessages;
            _currentInterviewStaticContent.Styles = screen.Styles;
            try
            {
              _logger.Debug("Getting Screen View");
              ViewLocationResult viewLocationResult;
              viewLocationResult = _viewLocator.LocateView("views/Interview/Screen", null);
              Response resp = _razorViewEngine.RenderView(viewLocationResult, screen, _renderContext);
              _logger.Debug("Returning Screen View");
              return ReadContents(resp.Contents, result, screen);
            }
            catch (Exception e)
            {
              // Rendering failures are returned as page text with the stack trace, so they never
              // reach the outer catch or ErrorInterview.
              return "Error: " + e.Message + "\r\n" + e.StackTrace;
            }

          case InterviewStatusCode.End:
            _logger.Debug("HandleUserAction: Completed {0}", surveyId);
            // The state manager is told before the end result is stored. The pause operation marks
            // the interview as suspended in the redirect.
            _stateManager.OnTransitioning();
            bool isSuspended = HttpContext.Route.ContainsKey("operation") &&
              string.Equals(HttpContext.Route["operation"], "pause", StringComparison.OrdinalIgnoreCase);
            SetEndInterviewResult(result);
            // HasWorkPackage and IsTestInterview are lowercased to "true" or "false". isSuspended
            // is formatted as it is, giving "True" or "False".
            return string.Format(CultureInfo.InvariantCulture, EndInterviewScript, _currentInterviewRepository.SurveyId,
              _currentInterviewRepository.SamplingPointId, result.InterviewId, _currentInterviewRepository.HasWorkPackage.ToString(CultureInfo.InvariantCulture).ToInvariantLower(),
              result.Status.EndReason, result.Status.IsTestInterview.ToString(CultureInfo.InvariantCulture).ToInvariantLower(),
              _currentInterviewRepository.AddressId, isSuspended);

          case InterviewStatusCode.Error:
            _logger.Debug("HandleUserAction: Error {0}", surveyId);
            return $"Error: {result.Status.StatusReason}";
        }
      }
      catch (Exception e)
      {
        _logger.Error("Exception handling user action: {0}", e);
        // Any exception, including one from the runner call, is turned into the runner's error
        // page text.
        return _interviewRunner.ErrorInterview(e.Message);
      }
      finally
      {
        // Logs the elapsed time on every exit, whether the method returns normally or after an
        // exception.
        _logger.Debug("Elapsedmillisecond for HandleUserAction is :{0}", sw.ElapsedMilliseconds);
      }

      // Reached only for a status code that none of the cases above handles.
      return null;
    }

    private void FillViewBag(InterviewResult result, Screen screen)
    {
      // If the view bag is not a dictionary, no values are set.
      var viewBag = _renderContext.Context.ViewBag as IDictionary<string, object>;
      if (viewBag != null)
      {
        viewBag["Channel"] = "CAPI";
        viewBag["CurrentScreen"] = screen;
        viewBag["TextDirection"] = screen.TextDirection;
        viewBag["CurrentScreenId"] = screen.ScreenId;
        // Test interviews get "test"; all others get "production".
        viewBag["ServiceInstanceId"] = result.Status.IsTestInterview ? "test" : "production";
        viewBag["ButtonName"] = result.ButtonName;
        viewBag["StartId"] = result.StartId;
        viewBag["Title"] = "NField Interview";
        viewBag["Zoom"] = "1.0";
        viewBag["Columns"] = "1";
      }

      DynamicDictionary.Create(viewBag);
    }

    private string ReadContents(Action<Stream> contents, InterviewResult result, Screen screen)
    {
      // The view bag is filled before the contents delegate runs, because that delegate writes the
      // rendered page.
      FillViewBag(result, screen);

      MemoryStream responseStream = new MemoryStream();

      try
      {
        contents(responseStream);
        // Rewinds the stream after the view has written it, so the reader starts from the first
        // byte.
        responseStream.Position = 0;
        using (var reader = new StreamReader(responseStream))
        {
          // The reader now owns the stream and disposes it. Nulling the local stops the finally
          // block from disposing it a second time.
          responseStream = null;

          return reader.ReadToEnd();
        }
      }
      finally
      {
        // Non-null only when an exception came before the reader took over the stream.
        if (responseStream != null)
        {
          responseStream.Dispose();
        }
      }
    }

    private static string GetButtonName(NameValueCollection parameters)
    {
      // First throws InvalidOperationException when no key starts with "button-". If several keys
      // do, the earliest in the collection's order wins.
      var key = parameters.AllKeys.First(parameter => parameter.StartsWith("button-", StringComparison.OrdinalIgnoreCase));
      return key.SubstringFrom('-');
    }

    private static InterviewData BindInterviewData(NameValueCollection formData)
    {
      string screenId = formData["screenId"];
      int historyOrder;
      // A missing or non-numeric historyOrder becomes 0.
      if (!Int32.TryParse(formData["historyOrder"], out historyOrder))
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

    private static IEnumerable<Answer> ParseAnswers(NameValueCollection formData)
    {
      // Keys matching "answer-..." become answers only when their value is not blank after
      // trimming. The stored value keeps its original whitespace.
      var answers = formData.AllKeys.Where(key => key.Matches(@"^(answer)\-(\w)*") && !string.IsNullOrEmpty(formData[key].Trim()))
                                    .Select(key => new Answer { AnswerId = key.SubstringFrom('-'), Value = formData[key] })
                                    .ToList();
      // Every "button-user-" key also becomes an answer, added after the text answers.
      var userButtonAnswers = formData.AllKeys.Where(key => key.StartsWith(UserButtonStart, StringComparison.OrdinalIgnoreCase)).Select(AnswerFromButtonId);
      answers.AddRange(userButtonAnswers);
      return answers;
    }

    private static Answer AnswerFromButtonId(string buttonId)
    {
      // "button-user-q1-yes" leaves "q1-yes", split at index 2, giving AnswerId "q1-button" and
      // Value "yes". "button-user-q1" has no '-', so it gives AnswerId "q1-button" with no Value.
      var answerPart = buttonId.Substring(UserButtonStart.Length);

      var splitIndex = answerPart.IndexOf('-');

      // Only the first '-' splits the text, so the value part may itself contain '-'.
      if (splitIndex == -1)
      {
        return new Answer
        {
          AnswerId = answerPart + ButtonValueTrailer
        };
      }

      return new Answer
      {
        AnswerId = answerPart.Substring(0, splitIndex) + ButtonValueTrailer,
        Value = answerPart.Substring(splitIndex + 1)
      };
    }

    private InterviewResult PreviousEndInterviewResult()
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
    /// Gives the Razor engine the Nancy context whose view bag FillViewBag fills, and sends view
    /// lookups to the injected locator.
    /// </summary>
    public class FakeRenderContext : IRenderContext
    {
      private readonly IViewLocator _viewLocator;
      private readonly NancyContext _nancyContext;

      public FakeRenderContext(IViewLocator viewLocator)
      {
        _nancyContext = new NancyContext();
        _viewLocator = viewLocator;
      }

      public NancyContext Context => _nancyContext;

      /// <summary>
      /// Generated once per process and shared by every render context, so every page gets the same
      /// token under the key "NCSRF".
      /// </summary>
      private static readonly string _tokenString = Guid.NewGuid().ToString();

      /// <summary>
      /// Each access yields a new cache that stores nothing, so every lookup calls the factory.
      /// </summary>
      public IViewCache ViewCache => new FakeViewCache();

      public KeyValuePair<string, string> GetCsrfToken()
      {
        return new KeyValuePair<string, string>(DEFAULT_CSRF_KEY, _tokenString);
      }

      public string HtmlEncode(string input) => throw new NotImplementedException();
      public ViewLocationResult LocateView(string viewName, object model) =>
        _viewLocator.LocateView(viewName, _nancyContext);

      public string ParsePath(string input) => throw new NotImplementedException();
    }

    public class FakeViewCache : IViewCache
    {
      /// <summary>
      /// Always invokes the factory, so nothing is reused between renders.
      /// </summary>
      public TCompiledView GetOrAdd<TCompiledView>(ViewLocationResult viewLocationResult,
        Func<ViewLocationResult, TCompiledView> valueFactory) =>
        valueFactory(viewLocationResult);
    }
  }
}
