/*
 * Anything that holds a settable reference to one control block.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IControlBlockHolder
    {
        IControlBlock Control { get; set; }
    }
}
