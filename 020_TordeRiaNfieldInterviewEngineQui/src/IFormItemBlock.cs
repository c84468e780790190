/*
 * A constrained input item with a definition argument and its index within the form.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IFormItemBlock : IInputItemConstraintContainer, IInputItem
    {
        IFormItemDefinitionArgument ItemDefinition { get; }
        int IndexInForm { get; }
    }
}
