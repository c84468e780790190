/*
 * Block pairing a variable-or-question argument with a typed control type argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    using StructuredDocuments;

    internal interface IControlBlock : IBlock
    {
        IArgument VariableOrQuestion { get; }

        IControlTypeArgument ControlType { get; }
    }
}
