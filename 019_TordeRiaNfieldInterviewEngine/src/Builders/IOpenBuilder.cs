/*
 * Builds open-answer content with a display hint, the current answer, labels, constraints and
 * rendering directives.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IOpenBuilder : IParagraphBuilderContainer, IParagraphContentBuilder<Open>, IParagraphContentBuilder, IConstraintContainer, IRenderingDirectivesContainer
    {
        string DisplayHint { get; }
        string Answer { get; }
        void AddLabel(LabelPosition position);
    }
}
