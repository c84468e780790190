/*
 * Undo record that carries no data. Undoing it asks the context's IStopwatch3Provider to undo its
 * own change, so whatever gets restored comes from the provider's state, not from this object.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Threading;
    using System.Threading.Tasks;
    using Helpers;

    using ProtoBuf;

    [ProtoContract(AsReferenceDefault = true)]
    internal class Stopwatch3Change : ChangeItemBase, IChange
    {
        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            cancellationToken.ThrowIfCancellationRequested();

            var stopwatch3Provider = context.GetExtension<IStopwatch3Provider>();
            stopwatch3Provider.UndoChange();

            return Task.CompletedTask;
        }
    }
}
