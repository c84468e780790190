/*
 * Variable value types, with None as the default value 0.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum VariableType
    {      
        None,
        Numeric,
        Text
    }
}
