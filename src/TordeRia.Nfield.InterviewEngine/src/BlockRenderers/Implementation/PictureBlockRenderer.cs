/*
 * Adds a picture to the current paragraph of the open screen segment, for both Picture and
 * PictureOnResponse blocks. The file-name argument is evaluated first. An absolute https URL is
 * added unchanged. Any other value has its part before the first semicolon resolved to an image
 * URL by the media file helper, and the remaining semicolon-separated options are appended back.
 * The picture goes into the paragraph's current basic content builder, or a new one if the style
 * has changed. Every path returns false.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Picture)]
    [BlockRendererDefinition(BlockType.PictureOnResponse)]
    internal sealed class PictureBlockRenderer : BlockRendererBase<IPictureBlock>
    {
        private readonly IParagraphContentBuilderFactory _contentBuilderFactory;
        private readonly IArgumentHelper _argumentHelper;
        private readonly IMediaFileHelper _mediaFileHelper;

        public PictureBlockRenderer(IParagraphContentBuilderFactory contentBuilderFactory, IArgumentHelper argumentHelper, IMediaFileHelper mediaFileHelper)
        {
            Ensure.ArgumentNotNull(contentBuilderFactory, "contentBuilderFactory");
            _contentBuilderFactory = contentBuilderFactory;
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _argumentHelper = argumentHelper;
            Ensure.ArgumentNotNull(mediaFileHelper, "mediaFileHelper");
            _mediaFileHelper = mediaFileHelper;
        }

        protected override Task<bool> RenderAsync(IPictureBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // With no screen builder or no open segment (for example after a page has finished),
            // nothing is added.
            if (screenBuilder == null || screenBuilder.CurrentSegmentBuilder == null)
            {
                return Task.FromResult(false);
            }

            // This runs before the file name is checked, so a paragraph and content builder can be
            // created even when the name is blank and no picture follows.
            var builder = GetCurrentContentBuilder(screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer);

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var mediaFileName = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.RelativeFileNameArgument);

            if (string.IsNullOrWhiteSpace(mediaFileName))
            {
                return Task.FromResult(false);
            }

            Uri mediaUri;
            // Only https qualifies; an http or file URI falls through and is resolved like a
            // relative name. An https value keeps any ";…" suffix as part of the URL.
            if (Uri.TryCreate(mediaFileName, UriKind.Absolute, out mediaUri) &&
                mediaUri.Scheme == Uri.UriSchemeHttps)
            {
                // We want to ignore any special options for web pictures
                builder.AddPicture(mediaFileName);
                return Task.FromResult(false);
            }

            // Example: "logo.png;width=200;height=50" gives fileName "logo.png" and rest
            // "width=200;height=50", so url becomes the resolved URL plus ";width=200;height=50".
            // A name with no semicolon yields one element and skips the append.
            var split = mediaFileName.Split(';');
            var fileName = split[0];

            var url = _mediaFileHelper.ResolveImageUrl(context.Survey, fileName);

            if (split.Length > 1)
            {
                // Aggregate is safe from an empty sequence here because Length > 1 leaves at least
                // one element after Skip(1).
                var rest = split.Skip(1).Aggregate((x, y) => (x + ";" + y));
                url = url + ";" + rest;
            }

            builder.AddPicture(url);
            return Task.FromResult(false);
        }

        private IBasicParagraphContentBuilder GetCurrentContentBuilder(IParagraphBuilderContainer builder)
        {
            // With no current paragraph, an empty-titled one is added so the picture always has a
            // container.
            var paragraphBuilder = builder.CurrentParagraphBuilder ?? builder.AddParagraphBuilder("");
            return GetContentBuilder(builder, paragraphBuilder);
        }

        private IBasicParagraphContentBuilder GetContentBuilder(IParagraphBuilderContainer builder, IParagraphContentContainer paragraphBuilder)
        {
            var contentBuilder = paragraphBuilder.CurrentContentBuilder as IBasicParagraphContentBuilder;

            // A new content builder is started when the current one isn't basic or its style
            // differs from the segment's current style, so a style change begins a new run of
            // content.
            if (contentBuilder == null || contentBuilder.StyleId != builder.SegmentBuilder.CurrentStyleId)
            {
                contentBuilder = _contentBuilderFactory.CreateBasicParagraphContentBuilder(builder.SegmentBuilder.CurrentStyleId);

                paragraphBuilder.AddContentBuilder<BasicParagraphContent>(contentBuilder);
            }
            return contentBuilder;
        }
    }
}
