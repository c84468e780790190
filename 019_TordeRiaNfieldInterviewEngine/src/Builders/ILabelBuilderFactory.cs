/*
 * Creates a label builder at a position for a given paragraph content type.
 */
namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ILabelBuilderFactory
    {
        ILabelBuilder<TContent> CreateLabelBuilder<TContent>(LabelPosition position)
            where TContent : ParagraphContentBase;
    }
}
