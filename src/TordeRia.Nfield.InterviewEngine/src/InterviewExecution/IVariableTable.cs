using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    /// <summary>
    /// Looks up variables by table index or by name, with an optional array index.
    /// </summary>
    internal interface IVariableTable
    {
        /// <summary>
        /// arrayIndex defaults to 0, the first element or a plain variable.
        /// </summary>
        IVariable GetVariable(int variableIndex, int arrayIndex = 0);

        IVariable GetVariable(string variableName, int arrayIndex = 0);

        IEnumerable<KeyValuePair<string, string>> SampleDataVariables {get;}
        
        void SetValueByIndex(int index, int arrayIndex, object value);

        /// <summary>
        /// Converts input string to Dictionary using "|" to seperate records and "=" to seperate values.
        /// EX: id=1234|age=20|gender=1 
        /// </summary>
        void InitializeSampleVariableArray(IVariableDefinition arrayVariable, int variableIndex, string value);

        /// <summary>
        /// Resets every variable in the table.
        /// </summary>
        void ResetVariables();
    }
}
