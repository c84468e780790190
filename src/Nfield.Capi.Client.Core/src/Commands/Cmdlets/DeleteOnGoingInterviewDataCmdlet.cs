using Nfield.Capi.Client.Core.CmdletParameters;
using Nfield.Capi.Client.Core.Media;
using Nfield.Capi.Client.Core.Utilities;
using Serilog;
using TordeRia;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
  /// <summary>
  /// Run by the name "DeleteOnGoingInterviewData" when an interview is left without saving: deletes
  /// the temporary interview data of the current interviewer and the media captured for the
  /// interview.
  /// </summary>
  [CmdletDefinition("DeleteOnGoingInterviewData")]
  internal sealed class DeleteOnGoingInterviewDataCmdlet : CmdletBase<DeleteOnGoingInterviewDataParameters>
  {
    private readonly ILogger _logger;
    private readonly IInterviewWriter _interviewWriter;
    private readonly ICapturedMediaFileCleaner _capturedMediaFileCleaner;

    public DeleteOnGoingInterviewDataCmdlet(ILogger logger, IInterviewWriter interviewWriter, ICapturedMediaFileCleaner capturedMediaFileCleaner)
    {
      Ensure.ArgumentNotNull(logger, "logger");
      Ensure.ArgumentNotNull(interviewWriter, "interviewWriter");
      Ensure.ArgumentNotNull(capturedMediaFileCleaner, "capturedMediaFileCleaner");
      _logger = logger.ForContext(GetType());
      _interviewWriter = interviewWriter;
      _capturedMediaFileCleaner = capturedMediaFileCleaner;
    }

    protected override void Execute(DeleteOnGoingInterviewDataParameters parameters)
    {
      // The ids are logged before any check, so null or empty ids still appear in the log as they
      // are.
      _logger.WithCustomProperty("surveyId", parameters.SurveyId).WithCustomProperty("interviewId", parameters.InterviewId)
        .Debug("Deleting ongoing interview data");

      // This runs unconditionally, even when the ids are missing. It clears data of the current
      // interviewer, not of the named interview.
      _interviewWriter.DeleteCurrentInterviewerTempInterviewData();

      // Media cleanup needs both ids, and either being null or empty skips it. The temp data above
      // has already been deleted by then.
      if (!string.IsNullOrEmpty(parameters.SurveyId) && !string.IsNullOrEmpty(parameters.InterviewId))
      {
        _capturedMediaFileCleaner.CleanInterviewFiles(parameters.SurveyId, parameters.InterviewId);
      }
    }
  }
}
