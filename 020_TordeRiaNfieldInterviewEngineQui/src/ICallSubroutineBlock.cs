/*
 * A block that calls a subroutine by name, carrying an order number and a field.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ICallSubroutineBlock : IBlock
    {

        string SubroutineName { get; }
        int Order { get; }
        IField Field { get; }
    }
}
