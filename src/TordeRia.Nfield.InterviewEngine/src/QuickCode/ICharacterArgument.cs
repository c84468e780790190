/*
 * Argument whose payload is a single char value.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface ICharacterArgument : IArgument
    {
        char Character { get; }
    }
}
