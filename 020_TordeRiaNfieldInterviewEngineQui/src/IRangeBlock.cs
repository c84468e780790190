/*
 * A constraint carrying one range value argument.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IRangeBlock : IInputItemConstraint
    {

        IArgument RangeValue { get; }
    }
}
