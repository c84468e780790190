/*
 * A block holding the list of variable definitions.
 */
using System.Collections.Generic;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IVariableTableBlock : IBlock
    {
        IList<IVariableDefinition> Variables { get; }
    }
}
