/*
 * Discards the interview held by the current-interview manager. Execute takes no parameters and
 * hands the work entirely to RemoveCurrentInterview, and the constructor rejects a null manager.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using Nfield.Capi.Client.Core.Nancy;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.RemoveCurrentInterview)]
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
