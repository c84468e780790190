/*
 * Declares creation of a label builder for a position, generic over any ParagraphContentBase type.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ILabelBuilderFactory
    {
        ILabelBuilder<TContent> CreateLabelBuilder<TContent>(LabelPosition position) where TContent : ParagraphContentBase;
    }
}
