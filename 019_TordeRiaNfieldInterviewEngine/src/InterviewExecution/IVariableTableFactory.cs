/*
 * Declares building an IVariableTable from a sequence of QuickCode variable definitions.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IVariableTableFactory
    {
        IVariableTable CreateVariableTable(IEnumerable<IVariableDefinition> variableDefinitions);
    }
}
