/*
 * Argument carrying one double value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IFloatArgument : IArgument
    {
        double Value { get; }
    }
}
