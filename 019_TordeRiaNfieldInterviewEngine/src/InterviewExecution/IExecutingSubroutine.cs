/*
 * Declares subroutine state for an executing block: activation records an IDocumentElement<IBlock>
 * to return to, read back through ReturnTo, alongside a settable LetReturnContinue flag.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IExecutingSubroutine
    {
        void ActivateSubroutine(IDocumentElement<IBlock> returnTo);
        IDocumentElement<IBlock> ReturnTo { get; }
        bool LetReturnContinue { get; set; }
    }
}
