/*
 * Undoes a repeat activation: Undo deactivates the stored block and makes whatever block
 * Deactivate returns the position's current repeat.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class RepeatActivateChange : Interfaces.IChange
    {
        private readonly Interfaces.QuickCode.IExecutingBlock _repeatInstance;

        internal RepeatActivateChange(Interfaces.QuickCode.IExecutingBlock repeatInstance)
        {
            Ensure.ArgumentNotNull(repeatInstance, "repeatInstance");
            _repeatInstance = repeatInstance;
        }

        public void Undo(Interfaces.IExecutionContext context)
        {
            // The position comes from the context passed to Undo rather than being captured when
            // the change is created.
            var currentPosition = context.GetExtension<Interfaces.IPosition>();
            currentPosition.CurrentRepeat = _repeatInstance.Deactivate();
        }
    }
}
