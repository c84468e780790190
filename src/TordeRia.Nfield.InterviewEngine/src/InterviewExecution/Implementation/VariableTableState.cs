/*
 * Serializable list of variable values that VariableTable reads and writes by position. The list
 * instance is created once and only its elements change.
 */
using System.Collections.Generic;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    class VariableTableState : IState
    {
        readonly IList<IVariable> _values = new List<IVariable>();

        [ProtoMember(1)] internal IList<IVariable> Values
        {
            get { return _values; }
        }
    }
}
