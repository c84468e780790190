/*
 * A named subroutine compound block that can generate an int call order.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface ISubroutineBlock : ICompoundBlock
    {

        string SubroutineName { get; }

        int GenerateCallOrder();
    }
}
