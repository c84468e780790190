/*
 * Declares setting a variable value by index and array index, and reading and setting the current
 * language.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IVariableValuesHelper
    {
        void SetVariableValue(int index, int arrayIndex, object value);
        string CurrentLanguage { get; }
        void SetCurrentLanguage(string language);
    }
}
