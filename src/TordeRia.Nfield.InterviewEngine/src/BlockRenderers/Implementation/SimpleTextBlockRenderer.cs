/*
 * Turns a plain text block into paragraph content on the screen being built. RenderAsync finds the
 * current segment's paragraph container, and BuildText splits the text on '\n'. A single break
 * becomes a line break inside the paragraph, and an empty inner line also ends the paragraph. Text
 * goes in through a basic content builder, which is reused only while the segment's style id stays
 * the same.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.SimpleText)]
    internal sealed class SimpleTextBlockRenderer : BlockRendererBase<ISimpleTextBlock>
    {
        private readonly IParagraphContentBuilderFactory _contentBuilderFactory;

        public SimpleTextBlockRenderer(IParagraphContentBuilderFactory contentBuilderFactory)
        {
            Ensure.ArgumentNotNull(contentBuilderFactory, "contentBuilderFactory");

            _contentBuilderFactory = contentBuilderFactory;
        }

        protected override Task<bool> RenderAsync(ISimpleTextBlock block, InterviewExecution.IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // Without a screen builder or an open segment there is nowhere to put the text, so the
            // block is skipped; both paths return false.
            if (screenBuilder == null || screenBuilder.CurrentSegmentBuilder == null)
            {
                return Task.FromResult(false);
            }

            string text = block.Text;

            // The container may be null, and BuildText then returns without adding anything.
            BuildText(screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer, text);

            return Task.FromResult(false);
        }

        private void BuildText(IParagraphBuilderContainer builder, string text)
        {
            Ensure.ArgumentNotNull(text, "text");

            if (builder == null)
            {
                return;
            }

            // Worked cases: "a\nb" gives ["a","b"], so b follows a line break in the same
            // paragraph. "a\n\nb" gives ["a","","b"], and the empty middle entry adds a line break
            // and ends the paragraph before b is added. A trailing "a\n" leaves only the line
            // break.
            string[] paragraphs = text.Split('\n');

            for (int i = 0; i < paragraphs.Length; i++)
            {
                // Create empty paragraph between paragraphs (but not again if a \n\n was detected)
                if (i > 0)
                {
                    AddLineBreakIfParagraphExists(builder);
                }

                // Except for the last and the first one (where an empty paragraph would also be added, this is done in the Layout style)
                if (i > 0 && i < paragraphs.Length - 1 && paragraphs[i].Length == 0)
                {
                    // '\n', or only '\n' surrounded by empty lines
                    builder.EndCurrentParagraph();
                    continue;
                }

                // Empty entries never add text, because AddTextToParagraph returns on empty
                // strings; a leading "\n" therefore adds nothing at i == 0.
                if (i < paragraphs.Length - 1 || paragraphs[i].Length > 0)
                {
                    AddTextToParagraph(builder, paragraphs[i]);
                }
            }
        }

        private void AddLineBreakIfParagraphExists(IParagraphBuilderContainer builder)
        {
            var paragraphBuilder = builder.CurrentParagraphBuilder;
            if (paragraphBuilder == null)
            {
                return;
            }

            IBasicParagraphContentBuilder basicContentBuilder = GetContentBuilder(builder, paragraphBuilder);
            // Checking LastContentIsLineBreak stops consecutive separators from stacking line
            // breaks at the end of the same content run.
            if (!basicContentBuilder.LastContentIsLineBreak)
            {
                basicContentBuilder.AddLineBreak();
            }
        }

        private IBasicParagraphContentBuilder GetContentBuilder(IParagraphBuilderContainer builder, IParagraphContentContainer paragraphBuilder)
        {
            var basicContentBuilder = paragraphBuilder.CurrentContentBuilder as IBasicParagraphContentBuilder;
            // A new content builder is made when the current one is missing, is not a basic
            // builder, or was created for another style id. A style change on the segment, as set
            // by TextStyleReferenceBlockRenderer, therefore starts a separate run of text.
            if (basicContentBuilder == null || basicContentBuilder.StyleId != builder.SegmentBuilder.CurrentStyleId)
            {
                // No content builder, or different style - create new
                basicContentBuilder = _contentBuilderFactory.CreateBasicParagraphContentBuilder(builder.SegmentBuilder.CurrentStyleId);
                paragraphBuilder.AddContentBuilder<BasicParagraphContent>(basicContentBuilder);
            }
            return basicContentBuilder;
        }

        private void AddTextToParagraph(IParagraphBuilderContainer builder, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // If no paragraph is open, a new paragraph builder is created with an empty string
            // argument.
            IParagraphContentContainer paragraphBuilder = builder.CurrentParagraphBuilder ?? builder.AddParagraphBuilder("");

            IBasicParagraphContentBuilder basicContentBuilder = GetContentBuilder(builder, paragraphBuilder);

            basicContentBuilder.AddText(text);
        }
    }
}
