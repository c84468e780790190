/*
 * Places a link to a survey media file into the paragraph currently being built. RenderAsync
 * evaluates the block's file-name argument and resolves the part before the first semicolon to a
 * URL for the survey through the media file helper. It then re-attaches any further
 * semicolon-separated parts unchanged and adds the result as a link. The link goes into the
 * current paragraph's basic content builder; a new paragraph or content builder is created when
 * none fits the segment's current style.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.ShowDocument)]
    internal sealed class ShowDocumentBlockRenderer : BlockRendererBase<IShowDocumentBlock>
    {
        private readonly IParagraphContentBuilderFactory _contentBuilderFactory;
        private readonly IArgumentHelper _argumentHelper;
        private readonly IMediaFileHelper _mediaFileHelper;

        public ShowDocumentBlockRenderer(IParagraphContentBuilderFactory contentBuilderFactory, IArgumentHelper argumentHelper, IMediaFileHelper mediaFileHelper)
        {
            Ensure.ArgumentNotNull(contentBuilderFactory, "contentBuilderFactory");
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(mediaFileHelper, "mediaFileHelper");

            _contentBuilderFactory = contentBuilderFactory;
            _argumentHelper = argumentHelper;
            _mediaFileHelper = mediaFileHelper;
        }

        protected override Task<bool> RenderAsync(IShowDocumentBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // With no screen builder or current segment there is nowhere to place the link, so the
            // block is skipped.
            if (screenBuilder == null || screenBuilder.CurrentSegmentBuilder == null)
            {
                return Task.FromResult(false);
            }
            // The content builder is fetched before the file name is checked, so a blank name can
            // still leave a new empty paragraph or content builder behind.
            var contentBuilder = GetCurrentContentBuilder(screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer);
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var fileName = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.RelativeFileNameArgument);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return Task.FromResult(false);
            }

            // Only the first part is resolved: "intro.pdf;a;b" resolves "intro.pdf" and then
            // appends ";a;b" to the resulting URL.
            var splittedFileName = fileName.Split(';');
            var path = splittedFileName[0];
            var fileUrl = _mediaFileHelper.ResolveFileUrl(context.Survey, path);

            if (splittedFileName.Length > 1)
            {
                fileUrl += ";" + string.Join(";", splittedFileName.Skip(1));
            }

            contentBuilder.AddLink(fileUrl);

            return Task.FromResult(false);
        }

        private IBasicParagraphContentBuilder GetCurrentContentBuilder(IParagraphBuilderContainer builder)
        {
            // Falls back to a new unnamed paragraph when the container has no current one.
            var pb = builder.CurrentParagraphBuilder ?? builder.AddParagraphBuilder(string.Empty);
            return GetContentBuilder(builder, pb);
        }

        private IBasicParagraphContentBuilder GetContentBuilder(IParagraphBuilderContainer builder, IParagraphContentContainer paragraphBuilder)
        {
            var cb = paragraphBuilder.CurrentContentBuilder as IBasicParagraphContentBuilder;
            // A current builder is reused only if it is a basic content builder with the segment's
            // current style. After a style change a new builder is created and appended, so the
            // link takes the new style.
            if (cb == null || cb.StyleId != builder.SegmentBuilder.CurrentStyleId)
            {
                cb = _contentBuilderFactory.CreateBasicParagraphContentBuilder(builder.SegmentBuilder.CurrentStyleId);
                paragraphBuilder.AddContentBuilder(cb);
            }
            return cb;
        }
    }
}
