/*
 * Restores the position's screen count on undo to the value captured when the change was created;
 * it holds no reference to the position itself.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class ScreenCountChange : Interfaces.IChange
    {
        private readonly int _previousValue;

        public ScreenCountChange(int previousValue)
        {
            _previousValue = previousValue;
        }

        public void Undo(Interfaces.IExecutionContext context)
        {
            var position = context.GetExtension<Interfaces.IPosition>();
            position.CurrentScreenCount = _previousValue;
        }
    }
}
