using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Nancy;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
  /// <summary>
  /// Run by the name "CleanCurrentInterviewAndWebCache" when an interview ends: drops the current
  /// interview and clears the web view cache, so the next interview starts clean.
  /// </summary>
  [CmdletDefinition("CleanCurrentInterviewAndWebCache")]
  internal sealed class CleanCurrentInterviewAndWebCacheCmdlet : CmdletBase
  {
    private readonly ICurrentInterviewManager _currentInterviewManager;
    private readonly IEnvironmentFuncs _environmentFuncs;

    public CleanCurrentInterviewAndWebCacheCmdlet(ICurrentInterviewManager currentInterviewManager, IEnvironmentFuncs environmentFuncs)
    {
      Ensure.ArgumentNotNull(currentInterviewManager, "currentInterviewManager");
      Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");
      _currentInterviewManager = currentInterviewManager;
      _environmentFuncs = environmentFuncs;
    }

    protected override void Execute()
    {
      _currentInterviewManager.RemoveCurrentInterview();
      _environmentFuncs.ClearWebCache();
    }
  }
}
