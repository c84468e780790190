/*
 * Defines a parameterless command that asks the injected interview writer to delete its temporary
 * interview data, then reports success.
 */
using TordeRia;
using Nfield.Capi.Client.Core.Utilities;

namespace Nfield.Capi.Client.Core.Commands
{
    /// <summary>
    /// Deletes all temporary interview data.
    /// </summary>
    [CommandDefinition("ClearStoredInterviewData", false)]
    public class ClearStoredInterviewDataCommand : CommandWithoutParametersBase
    {
        private readonly IInterviewWriter _interviewWriter;

        public ClearStoredInterviewDataCommand(IInterviewWriter interviewWriter)
        {
            // Rejecting null here lets Execute use the writer without a check.
            Ensure.ArgumentNotNull(interviewWriter, nameof(interviewWriter));

            _interviewWriter = interviewWriter;
        }

        protected override void Execute(System.Action<CommandResult> onComplete)
        {
            _interviewWriter.DeleteAllTempCapiInterviewData();
            // Reached only if the delete call returns without throwing; a null callback is
            // skipped.
            onComplete?.Invoke(CommandResult.Ok);
        }
    }
}
