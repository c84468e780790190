/*
 * Input constraint whose range value is a general argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IRangeBlock : IInputItemConstraint
    {
        IArgument RangeValue { get; }
    }
}
