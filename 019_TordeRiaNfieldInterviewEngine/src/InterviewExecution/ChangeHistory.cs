namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using System.Collections.Generic;

    using DependencyInjection;

    /// <summary>
    /// Records reversible changes and undoes them all at once, newest first, so each change
    /// restores the state that held just before it was made.
    /// </summary>
    [Binding(typeof(IChangeHistory))]
    internal class ChangeHistory : IChangeHistory
    {
        internal Stack<IChange> _changeStack = new Stack<IChange>();

        /// <summary>
        /// Adds a change to the change history.
        /// </summary>
        /// <param name="change">The change.</param>
        public void Add(IChange change)
        {
            _changeStack.Push(change);
        }

        /// <summary>
        /// Undoes all recorded changes.
        /// </summary>
        /// <param name="context">The execution context.</param>
        public void Undo(IExecutionContext context)
        {
            // Pops until the stack is empty, so after Undo the history is cleared and a second
            // Undo does nothing.
            while (_changeStack.Count > 0)
            {
                IChange change = _changeStack.Pop();
                change.Undo(context);
            }
        }
    }
}
