/*
 * Undo record holding the stratification rejection reason from before a change. Undoing writes
 * that text back through ResetLastStratificationRejectionReason, which sets the state directly, so
 * the undo adds no new change of its own.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Threading;
    using System.Threading.Tasks;

    using ProtoBuf;

    [ProtoContract(AsReferenceDefault = true)]
    internal sealed class StratificationChange : ChangeItemBase, IChange
    {
        [ProtoMember(1)]
        private readonly string _extraInformation;

        public StratificationChange()
        {
        }

        public StratificationChange(string extraInformation)
        {
            _extraInformation = extraInformation;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            var stratificationExtension = context.GetExtension<IStratificationExtension>();
            stratificationExtension.ResetLastStratificationRejectionReason(_extraInformation);

            return Task.CompletedTask;
        }
    }
}
