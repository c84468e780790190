/*
 * Argument carrying one int value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IIntegerArgument : IArgument
    {
        int Value { get; }
    }
}
