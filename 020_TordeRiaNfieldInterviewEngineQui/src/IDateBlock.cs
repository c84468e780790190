/*
 * A block whose single target argument can be replaced through its setter.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IDateBlock : IBlock
    {

        IArgument Target { get; set; }
    }
}
