/*
 * Gives expression evaluation read access to variables by index or by name, with arrayIndex
 * defaulting to 0. It also gives answers, categories by question and reference, variable
 * definitions and the current repeat.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IEvaluatorContext
    {
        object GetVariableValue(int variableIndex, int arrayIndex = 0);
        object GetVariableValue(string variableName, int arrayIndex = 0);
        string GetAnswer(int questionNumber, IExpressionEvaluatorResult rightHandSide);
        IResponseBlock FindCategory(int questionNumber, int categoryReference);
        IVariableDefinition GetVariableDefinition(int variableIndex);
        IExecutingBlock CurrentRepeat { get; }
    }
}
