/*
 * Deletes the current interviewer's temporary interview data and, when both the interviewer id and
 * the survey id are known, that survey's captured media files, running the work on a thread-pool
 * task. Both entry points share one private worker. ExecuteAsync awaits the worker and turns any
 * exception into a false result. Execute starts the worker without waiting and reports the outcome
 * through a callback. The worker's failure handling depends on the path: with no callback it logs
 * and rethrows, and with a callback it logs, swallows and reports false.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Core.Actions
{
  [BindingAttribute(typeof(IDiscardOngoingInterviewDataAction), Behavior = BindingBehavior.WeakSingleton)]
  public class DiscardOngoingInterviewDataAction : IDiscardOngoingInterviewDataAction
  {
    private readonly ILogger _logger;
    private readonly IInterviewWriter _interviewWriter;
    private readonly ICapturedMediaFileCleaner _capturedMediaFileCleaner;

    public DiscardOngoingInterviewDataAction(ILogger logger, IInterviewWriter interviewWriter,
      ICapturedMediaFileCleaner capturedMediaFileCleaner)
    {
      Ensure.ArgumentNotNull(logger, "logger");
      Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
      Ensure.ArgumentNotNull(capturedMediaFileCleaner, "capturedMediaFileCleaner");

      // ForContext(GetType()) tags every entry this instance logs with its concrete class as the
      // source.
      _logger = logger.ForContext(GetType());
      _interviewWriter = interviewWriter;
      _capturedMediaFileCleaner = capturedMediaFileCleaner;
    }

    public async Task<bool> ExecuteAsync(IInterviewStartContext interviewContext)
    {
      try
      {
        // The JSON serialization sits inside the try, so if it throws, the bare catch below
        // reports false just as it would for a failed deletion.
        _logger.Debug($"ExecutingAsync DiscardOngoingInterviewDataAction params: {JsonConvert.SerializeObject(interviewContext)}");

        // The worker gets no callback here, so its own catch rethrows; the exception comes out of
        // the await and becomes the false result.
        await Task.Run( () =>
        {
          DeleteCurrentInterviewerTempData(interviewContext);
        });
      }
      catch
      {
        return false;
      }
      return true;
    }

    public void Execute(IInterviewStartContext interviewContext, Action<bool> callback)
    {

      // Unlike in ExecuteAsync, this log line is outside any try, so a serialization failure
      // throws synchronously to the caller and the callback is never run.
      _logger.Debug($"DiscardOngoingInterviewDataAction with callback PrepareInterviewingAction params: {JsonConvert.SerializeObject(interviewContext)}");

      // The task is not awaited, so Execute returns at once and the outcome reaches the caller
      // only through callback, on a thread-pool thread.
      Task.Run(() =>
      {
        DeleteCurrentInterviewerTempData(interviewContext, callback);
      });
    }

    private void DeleteCurrentInterviewerTempData(IInterviewStartContext interviewStartContext, Action<bool> callback = null)
    {
      var success = false;
      try
      {
        // The null check runs inside the try so that a null context is logged like any other
        // failure; a callback caller then gets false instead of an exception.
        Ensure.ArgumentNotNull(interviewStartContext, nameof(interviewStartContext));
        _interviewWriter.DeleteCurrentInterviewerTempInterviewData();
        // Media cleanup is skipped, not failed, when either id is null or empty; by then the
        // temporary data has already been deleted, so success still ends up true.
        if (!string.IsNullOrEmpty(CurrentUser.Current.InterviewerId) &&
            !string.IsNullOrEmpty(interviewStartContext.SurveyId))
        {
          _capturedMediaFileCleaner.CleanInterviewFiles(interviewStartContext.SurveyId, CurrentUser.Current.InterviewerId);
        }

        success = true;
      }
      catch (Exception exception)
      {
        // The context may be the null that failed the check above, so it is serialized only when
        // present.
        var contextAsText = interviewStartContext != null ? JsonConvert.SerializeObject(interviewStartContext) : "null";
        _logger.Error(exception, $"DeleteCurrentInterviewerTempData exception params: {contextAsText}");
        
        // The exception is rethrown only on the awaited path; on the callback path it is
        // swallowed, and success stays false.
        if (callback == null)
        {
          throw;
        }
      }
      finally
      {
        // The finally block runs after both success and a swallowed failure, so a supplied
        // callback is invoked once with the result; on the rethrow path callback is null and
        // nothing runs.
        callback?.Invoke(success);
      }
    }
  }
}
