/*
 * Change entry recorded after every external data fetch. Undoing it steps the context's
 * IExternalDataProvider history index back by one, so rerunning the same block replays the cached
 * fetch.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ProtoContract(AsReferenceDefault = true)]
	internal class ExternalDataChange : ChangeItemBase, IChange
	{
		public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
		{
			Ensure.ArgumentNotNull(context, "context");
			// Cancellation is checked before the index moves, so a cancelled undo leaves the
			// provider unchanged.
			cancellationToken.ThrowIfCancellationRequested();

			var externalDataProvider = context.GetExtension<IExternalDataProvider>();
			externalDataProvider.UndoChange();
			return Task.CompletedTask;
		}
	}
}
