/*
 * Undo record for one variable or array element. It stores the table index and the previous
 * IVariable, whose own Index gives the element (0 for a scalar). UndoAsync writes the old value
 * back through the variable table.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    class VariableChange : ChangeItemBase, IChange
    {
        /// <summary>
        /// The table replaces Variable objects on every write, so this captured object keeps the
        /// old value.
        /// </summary>
        [ProtoMember(1)] readonly IVariable _value;
        [ProtoMember(2)] readonly int _index;

        public VariableChange() { }

        internal VariableChange(int index, IVariable value)
        {
            Ensure.ArgumentNotNull(value, "value");

            _index = index;
            _value = value;
        }

        public Task UndoAsync(IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(context, "context");

            cancellationToken.ThrowIfCancellationRequested();

            var variableTable = context.GetExtension<IVariableTable>();
            variableTable.SetValueByIndex(_index, _value.Index, _value.Value);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Two changes are the same item when they target the same table index and the same
        /// element.
        /// </summary>
        public override bool IsSameItem(IChange change)
        {
            var item = change as VariableChange;
            return item != null && item._index == _index && item._value.Index == _value.Index;
        }

        /// <summary>
        /// An int's hash is its own value, so index 5 element 2 and index 2 element 5 both give 5 ^
        /// 2 = 7 before the type hash; IsSameItem then tells them apart.
        /// </summary>
        public override int ItemHash => GetType().GetHashCode() ^ _index.GetHashCode() ^ _value.Index.GetHashCode();

        public override IChange FindSameItem(IChangeHistory changeHistory)
        {
            return changeHistory.FindSameChangeInDictionary(this);
        }
    }
}
