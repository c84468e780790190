/*
 * Constrained input item inside a form, with its definition argument and integer index in the
 * form.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IFormItemBlock : IInputItemConstraintContainer, IInputItem
    {
        IFormItemDefinitionArgument ItemDefinition { get; }

        int IndexInForm { get; }
    }
}
