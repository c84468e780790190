/*
 * Undoes a subroutine deactivation by reactivating the instance with the return target it had when
 * this change was constructed.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using Interfaces.QuickCode;
    using StructuredDocuments;

    internal class SubroutineDeactivateChange : Interfaces.IChange
    {
        private IExecutingSubroutine _subroutineInstance;

        private IDocumentElement<IBlock> _previousReturnTo;

        internal SubroutineDeactivateChange(IExecutingSubroutine subroutineInstance)
        {
            Ensure.ArgumentNotNull(subroutineInstance, "subroutineInstance");

            _subroutineInstance = subroutineInstance;
            // ReturnTo is captured here, so create the change before ReturnTo is altered; a null
            // value is passed back unchanged.
            _previousReturnTo = _subroutineInstance.ReturnTo;
        }

        public void Undo(Interfaces.IExecutionContext context)
        {
            _subroutineInstance.ActivateSubroutine(_previousReturnTo);
        }
    }
}
