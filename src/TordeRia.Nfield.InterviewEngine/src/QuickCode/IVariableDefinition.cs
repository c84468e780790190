/*
 * Describes one variable by its name, VariableType, predefined and sample-data flags, and array
 * length.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IVariableDefinition
    {

        string Name { get; }

        VariableType VariableType { get; }

        bool IsPredefined { get; }

        bool IsSampleData { get; }

        int ArrayLength { get; }
    }
}
