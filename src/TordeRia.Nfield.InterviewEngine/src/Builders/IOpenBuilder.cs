/*
 * Declares a builder for an open item. It is paragraph content, a paragraph and constraint holder
 * and a rendering-directives holder, and it exposes an answer and labels.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IOpenBuilder : IParagraphBuilderContainer, IParagraphContentBuilder<Open>, IConstraintContainer, IRenderingDirectivesContainer
    {
        string DisplayHint { get; }

        string Answer { get; }

        void AddLabel(LabelPosition position);
    }
}
