/*
 * Adds an image to the paragraph content currently being built, including inside a compound input
 * item when OpenInputItemRenderer has made its open builder the paragraph container. The image
 * path joins the survey's domain id, the survey id and the evaluated relative file name with
 * slashes. Paragraph and content builders already in progress are reused, and new ones are created
 * only when missing or when the style no longer matches.
 */
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
	[BlockRendererDefinition(BlockType.Picture)]
	[BlockRendererDefinition(BlockType.TabletPicture)]
	internal sealed class PictureBlockRenderer : BlockRendererBase<IPictureBlock>
	{
		public PictureBlockRenderer(IParagraphContentBuilderFactory contentBuilderFactory, IArgumentHelper argumentHelper)
		{
			Ensure.ArgumentNotNull(contentBuilderFactory, "contentBuilderFactory");
			Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
			_contentBuilderFactory = contentBuilderFactory;
			_argumentHelper = argumentHelper;
		}

		protected override bool Render(IPictureBlock block, IExecutionContext context)
		{
			Ensure.ArgumentNotNull(block, "block");
			Ensure.ArgumentNotNull(context, "context");
			IScreenBuilder screenBuilder = context.GetExtension<IScreenBuilder>();
			// Nothing is rendered when no screen or segment is being built.
			if (screenBuilder == null || screenBuilder.CurrentSegmentBuilder == null)
			{
				return false;
			}
			IBasicParagraphContentBuilder parentBuilder = GetParagraphBuilder(screenBuilder.CurrentSegmentBuilder.CurrentParagraphBuilderContainer);
			IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
			// E.g. domain "d1", survey "s2" and a file argument evaluating to "logo.png" give
			// "d1/s2/logo.png".
			string fileName = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", context.Survey.DomainId, context.Survey.Id,
			                                _argumentHelper.GetTextArgumentValue(evaluatorContext, block.RelativeFileNameArgument));
			parentBuilder.AddPicture(fileName);
			return false;
		}

		private IBasicParagraphContentBuilder GetParagraphBuilder(IParagraphBuilderContainer builder)
		{
			// Uses the container's current paragraph, or starts one when none is open.
			IParagraphContentContainer paragraphContentContainer = (builder.CurrentParagraphBuilder ?? builder.AddParagraphBuilder(""));
			return GetContentBuilder(builder, paragraphContentContainer);
		}

		private IBasicParagraphContentBuilder GetContentBuilder(IParagraphBuilderContainer builder, IParagraphContentContainer paragraphBuilder)
		{
			var contentBuilder = paragraphBuilder.CurrentContentBuilder as IBasicParagraphContentBuilder;
			// A new basic content builder is started when the current content is of another kind
			// or was built under a different style, so earlier content keeps its old style.
			if (contentBuilder == null || contentBuilder.StyleId != builder.ScreenBuilder.CurrentStyleId)
			{
				contentBuilder = _contentBuilderFactory.CreateBasicParagraphContentBuilder(builder.ScreenBuilder.CurrentStyleId);
				paragraphBuilder.AddContentBuilder<BasicParagraphContent>(contentBuilder);
			}
			return contentBuilder;
		}

		#region Fields

		private readonly IParagraphContentBuilderFactory _contentBuilderFactory;
		private readonly IArgumentHelper _argumentHelper;
		#endregion
	}
}
