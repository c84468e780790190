/*
 * An executing subroutine records the document element to return to when it is activated, and a
 * flag that controls whether execution continues after the return.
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
