/*
 * Restores the context's styles on undo; StylesLoader.ReloadStyles builds this change from the
 * styles in place before it assigns a new collection.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System.Collections.Generic;
    using QuickCode;

    internal class StylesChange : Interfaces.IChange
    {
        private IEnumerable<Style> _styles;

        internal StylesChange(IEnumerable<Style> styles)
        {
            _styles = styles;
        }

        public void Undo(Interfaces.IExecutionContext context)
        {
            context.Styles = _styles;
        }
    }
}
