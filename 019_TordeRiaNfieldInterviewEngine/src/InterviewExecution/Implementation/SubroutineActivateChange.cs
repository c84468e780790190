/*
 * Undoes a subroutine activation: it deactivates the instance and then puts back the CurrentOrder
 * it had when this change was created.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using Interfaces.QuickCode;

    internal class SubroutineActivateChange : Interfaces.IChange
    {
        private IExecutingBlock _subroutineInstance;

        private int _previousOrder;

        internal SubroutineActivateChange(IExecutingBlock subroutineInstance)
        {
            Ensure.ArgumentNotNull(subroutineInstance, "subroutineInstance");

            _subroutineInstance = subroutineInstance;
            // The order is read here, so the change must be created before CurrentOrder is
            // changed.
            _previousOrder = subroutineInstance.CurrentOrder;
        }
        public void Undo(Interfaces.IExecutionContext context)
        {
            _subroutineInstance.Deactivate();
            _subroutineInstance.CurrentOrder = _previousOrder;
        }
    }
}
