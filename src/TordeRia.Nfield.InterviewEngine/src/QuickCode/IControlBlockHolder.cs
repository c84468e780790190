/*
 * Holder of one IControlBlock that can be reassigned after construction.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IControlBlockHolder
    {
        IControlBlock Control { get; set; }
    }
}
