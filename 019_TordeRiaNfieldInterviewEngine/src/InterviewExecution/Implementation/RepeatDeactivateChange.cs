/*
 * Undoes a repeat deactivation: Undo reactivates the stored repeat with its saved repetitions
 * under the current repeat, then makes it current again.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class RepeatDeactivateChange : Interfaces.IChange
    {
        private readonly Interfaces.QuickCode.IExecutingBlock _repeatInstance;
        private readonly int[] _repetitions;

        internal RepeatDeactivateChange(Interfaces.QuickCode.IExecutingBlock repeatInstance, int[] repetitions)
        {
            Ensure.ArgumentNotNull(repeatInstance, "repeatInstance");
            Ensure.ArgumentNotNull(repetitions, "repetitions");

            _repeatInstance = repeatInstance;
            _repetitions = repetitions;
        }

        public void Undo(Interfaces.IExecutionContext context)
        {
            var currentPosition = context.GetExtension<Interfaces.IPosition>();
            // The stored block must also implement IExecutingRepeat, otherwise this cast throws
            // InvalidCastException.
            var repeat = (Interfaces.QuickCode.IExecutingRepeat)_repeatInstance;
            // Reads the current repeat before the next line overwrites it with this one.
            repeat.ActivateRepeat(currentPosition.CurrentRepeat, _repetitions);
            currentPosition.CurrentRepeat = _repeatInstance;
        }
    }
}
