/*
 * An argument carrying a double-precision value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IFloatArgument : IArgument
    {
        double Value { get; }
    }
}
