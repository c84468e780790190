/*
 * Undoes a variable assignment by writing the saved previous value back into the table slot.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class VariableChange : Interfaces.IChange
    {
        private readonly Interfaces.IVariableTable _variableTable;
		
        private readonly Interfaces.IVariable _value;

        private readonly int _index;

        internal VariableChange(Interfaces.IVariableTable variableTable, int index, Interfaces.IVariable value)
        {
            Ensure.ArgumentNotNull(variableTable, "variableTable");
            Ensure.ArgumentNotNull(value, "value");

            _variableTable = variableTable;
            _index = index;
            _value = value;
        }

        public void Undo(Interfaces.IExecutionContext context)
        {
            // The saved value's own Index picks the target: an element with Index 2 restores array
            // position 2, while a scalar's Index 0 replaces the whole slot.
            _variableTable.SetValueByIndex(_index, _value.Index, _value.Value);
        }
    }
}
