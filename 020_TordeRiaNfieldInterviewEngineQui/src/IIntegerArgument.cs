/*
 * An argument carrying one int value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IIntegerArgument : IArgument
    {

        int Value { get; }

    }
}
