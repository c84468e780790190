/*
 * Writes a plain text block into the paragraph container that the current segment builder points
 * at, and does nothing when there is no screen, segment or container. BuildText splits the text on
 * newlines. Single newlines become line breaks, empty interior lines end the paragraph, and the
 * text of each line is appended to the current paragraph, or to a new one if none is open.
 * GetContentBuilder keeps each run of content in one style by starting a new run whenever the
 * screen's current style changes.
 */
using System;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Text)]
    internal sealed class SimpleTextBlockRenderer : BlockRendererBase<ISimpleTextBlock>
    {
        private readonly IParagraphContentBuilderFactory _contentBuilderFactory;

        public SimpleTextBlockRenderer(IParagraphContentBuilderFactory contentBuilderFactory)
        {
            Ensure.ArgumentNotNull(contentBuilderFactory, "contentBuilderFactory");

            _contentBuilderFactory = contentBuilderFactory;
        }

        /// <summary>
        /// Renders the specified block.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="context">The context.</param>
        /// <returns>True if the renderer renders an entire route; false otherwise.</returns>
        protected override bool Render(ISimpleTextBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var screenBuilder = context.GetExtension<IScreenBuilder>();

            // NOTE Should not render if the simple text block is defined outside a form.
            // This is because locked text blocks could exist there for single assignments.
            if (screenBuilder == null || screenBuilder.CurrentSegmentBuilder == null)
            {
                return false;
            }
            var text = block.Text;

            // Text goes wherever the segment's paragraph container currently points, which other
            // renderers such as the scale renderer redirect; a null container drops the text.
            BuildText(screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer, text);

            return false;
        }

        private void BuildText(IParagraphBuilderContainer builder, string text)
        {
            Ensure.ArgumentNotNull(text, "text");

            if (builder == null)
            {
                return;
            }

            var textLines = text.Split('\n');

            for (var i = 0; i < textLines.Length; ++i)
            {
                // From the second line on, a break is added first. For "a\nb\n" the lines are a, b
                // and empty: a is added, then a break and b, then a break, and the trailing empty
                // line adds nothing.
                if (i > 0)
                {
                    AddLineBreakIfParagraphExists(builder);
                }

                // An empty interior line ends the current paragraph, while an empty last line
                // comes from a trailing newline and adds no text.
                if (i > 0 && i < textLines.Length - 1 && textLines[i].Length == 0)
                {
                    builder.EndCurrentParagraph();
                }
                else if (i < textLines.Length - 1 || textLines[i].Length > 0)
                {
                    AddTextToParagraph(builder, textLines[i]);
                }
            }
        }

        private void AddLineBreakIfParagraphExists(IParagraphBuilderContainer builder)
        {
            var paragraphBulder = builder.CurrentParagraphBuilder;

            if (paragraphBulder == null)
            {
                return;
            }

            var contentBuilder = GetContentBuilder(builder, paragraphBulder);

            // Skipped when the last content is already a break, so repeated newlines don't stack
            // breaks in one paragraph.
            if (!contentBuilder.LastContentIsLineBreak)
            {
                contentBuilder.AddLineBreak();
            }
        }

        private IBasicParagraphContentBuilder GetContentBuilder(IParagraphBuilderContainer builder, IParagraphContentContainer paragraphBuilder)
        {
            var contentBuilder = paragraphBuilder.CurrentContentBuilder as IBasicParagraphContentBuilder;
            // The current run is reused only when it is basic content in the current style;
            // otherwise a new run in that style is appended, so a style change starts a new run.
            if (contentBuilder == null || contentBuilder.StyleId != builder.ScreenBuilder.CurrentStyleId)
            {
                contentBuilder = _contentBuilderFactory.CreateBasicParagraphContentBuilder(builder.ScreenBuilder.CurrentStyleId);
                paragraphBuilder.AddContentBuilder<BasicParagraphContent>(contentBuilder);
            }
            return contentBuilder;
        }

        private void AddTextToParagraph(IParagraphBuilderContainer builder, string text)
        {
            // Empty text is skipped so that no empty paragraph is created, for example for an
            // empty first line.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // If no paragraph is open, one is started with an empty name before the text is added.
            var paragraphBuilder = builder.CurrentParagraphBuilder ?? builder.AddParagraphBuilder("");
            var contentBuilder = GetContentBuilder(builder, paragraphBuilder);

            contentBuilder.AddText(text);
        }
    }
}
