/*
 * An internal constraint giving a scale's item count and item spacing as integer arguments.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IScaleItemDefinitionBlock : IInputItemConstraint
    {

        IIntegerArgument NumberOfItems { get; }

        IIntegerArgument ItemSpacing { get; }
    }
}
