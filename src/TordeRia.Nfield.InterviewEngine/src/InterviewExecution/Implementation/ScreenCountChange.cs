/*
 * Undo record for the screen count: it keeps the count from before a change and, when undone,
 * writes it back to the position extension's CurrentScreenCount. IsSameItem treats every
 * ScreenCountChange as the same item, so FindSameItem lets the change history find an earlier
 * screen count change on its stack by type alone.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class ScreenCountChange : ChangeItemBase, IChange
    {
        /// <summary>
        /// Serialized as protobuf field 1; with the parameterless constructor it stays 0 until
        /// deserialization fills it.
        /// </summary>
        [ProtoMember(1)] private readonly int _previousValue;

        public ScreenCountChange()
        {
        }

        public ScreenCountChange(int previousValue)
        {
            _previousValue = previousValue;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            cancellationToken.ThrowIfCancellationRequested();

            var position = context.GetExtension<IPosition>();

            position.CurrentScreenCount = _previousValue;

            return Task.CompletedTask;
        }

        public override bool IsSameItem(IChange change)
        {
            return change is ScreenCountChange;
        }
    
        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInChangeStack(this);
        }    
    }
}
