/*
 * A cmdlet registered as RemoveCurrentInterview whose Execute passes the call straight to the
 * injected current-interview manager, which removes the current interview.
 */
using Nfield.Capi.Client.Core.Nancy;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
  [CmdletDefinition("RemoveCurrentInterview")]
  internal sealed class RemoveCurrentInterviewCmdlet : CmdletBase
  {
    private readonly ICurrentInterviewManager _currentInterviewManager;

    public RemoveCurrentInterviewCmdlet(ICurrentInterviewManager currentInterviewManager)
    {
      Ensure.ArgumentNotNull(currentInterviewManager, "currentInterviewManager");
      _currentInterviewManager = currentInterviewManager;
    }

    protected override void Execute()
    {
      _currentInterviewManager.RemoveCurrentInterview();
    }
  }
}
