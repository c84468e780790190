/*
 * An undoable change added after each tracked request. Undoing it checks the context and
 * cancellation, then tells the context's request provider to move its history cursor back by one,
 * and completes synchronously.
 */
using ProtoBuf;
using System.Threading.Tasks;
using static TordeRia.Ensure;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class RequestStateChange : ChangeItemBase, IChange
    {
        public Task UndoAsync(IExecutionContext context,
                              System.Threading.CancellationToken cancellationToken)
        {
            ArgumentNotNull(context, nameof(context));
            cancellationToken.ThrowIfCancellationRequested();

            var requestProvider = context.GetExtension<IRequestProvider>();
            requestProvider.UndoChange();

            return Task.CompletedTask;
        }
    }
}
