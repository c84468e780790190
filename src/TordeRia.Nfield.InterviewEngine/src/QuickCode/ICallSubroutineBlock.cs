/*
 * Block naming a subroutine, with an integer order and an IField.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface ICallSubroutineBlock : IBlock
    {
        string SubroutineName { get; }
        int Order { get; }
        IField Field { get; }
    }
}
