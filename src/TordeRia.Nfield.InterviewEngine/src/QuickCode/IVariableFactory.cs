/*
 * Reads one variable definition from a raw stream.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IVariableFactory
    {
        IVariableDefinition ReadFromStream(System.IO.Stream streamReader);
    }
}
