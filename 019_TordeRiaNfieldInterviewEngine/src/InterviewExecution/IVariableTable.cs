/*
 * Declares variable lookup by index or by name, each with an array index defaulting to 0, and
 * setting a value by index that returns an IVariable.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IVariableTable
    {
        IVariable GetVariable(int variableIndex, int arrayIndex = 0);
        IVariable GetVariable(string variableName, int arrayIndex = 0);
        IVariable SetValueByIndex(int index, int arrayIndex, object value);
    }
}
