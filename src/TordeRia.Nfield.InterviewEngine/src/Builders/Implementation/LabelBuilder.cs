/*
 * Builds a Label that holds its position and the contents collected by the base content builder,
 * typed as TContent.
 */
using TordeRia.Nfield.InterviewEngine.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(LabelBuilder<>))]
    internal sealed class LabelBuilder<TContent> : ParagraphContentBuilderBase, ILabelBuilder<TContent> where TContent : ParagraphContentBase
    {
        public LabelPosition Position { get; internal set; }

        #region ILabelBuilder<TContent> Members

        public Label<TContent> Build()
        {
            // BuildContents comes from the base class and converts collected content into TContent
            // items.
            return new Label<TContent> { Position = Position, Contents = BuildContents<TContent>() };
        }

        #endregion
    }
}
