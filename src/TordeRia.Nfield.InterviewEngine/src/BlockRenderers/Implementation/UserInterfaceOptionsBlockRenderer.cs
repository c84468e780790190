/*
 * Applies a block's semicolon-separated UI options either as interview-wide defaults or to the
 * part of the screen being built. IsGlobal decides which: options count as global when no segment
 * is being built and the matrix extensions hold no matrix. The parsed options are merged with the
 * stored global ones, validated, and scanned for an orientation and for media entries. For local
 * blocks only, they are then attached to the current rendering directives.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.UserInterfaceOptions)]
    internal sealed class UserInterfaceOptionsBlockRenderer : CompoundBlockRendererBase<IUserInterfaceOptionsBlock>
    {
        private readonly IArgumentHelper _argumentHelper;

        private readonly IMediaFileHelper _mediaFileHelper;

        private readonly IUIOptionFactory _uiOptionFactory;

        public UserInterfaceOptionsBlockRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IArgumentHelper argumentHelper,
            IMediaFileHelper mediaFileHelper,
            IUIOptionFactory uiOptionFactory)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(mediaFileHelper, "mediaFileHelper");
            Ensure.ArgumentNotNull(uiOptionFactory, "uiOptionFactory");

            _argumentHelper = argumentHelper;
            _mediaFileHelper = mediaFileHelper;
            _uiOptionFactory = uiOptionFactory;
        }

        protected override Task<bool> RenderAsync(IUserInterfaceOptionsBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            bool isTheGlobalUIOptions = IsGlobal(context);
            var interviewInitState = context.GetExtension<IInterviewInitState>();

            // if this is global UI options and we are initializing a interview
            // let's skip any rendering, otherwise we bring all global options to the interview
            if (interviewInitState.IsInInitBlock && isTheGlobalUIOptions)
            {
                return Task.FromResult(false);
            }

            var ctx = context.GetExtension<IEvaluatorContext>();

            string uiOptions = block.Options != null ? _argumentHelper.GetTextArgumentValue(ctx, block.Options) : string.Empty;
            // Empty entries are dropped and each remaining one becomes an option object, so
            // "a;b;;c" gives three options. A block with no Options argument gives none.
            var options = uiOptions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(i => _uiOptionFactory.Build(i));

            var registry = context.GetExtension<IRenderingDirectivesRegistry>();
            options = registry.CombineWithGlobalOptions(options).ToList();

            // if we are going to set uioptions globally we need to drop any local
            if (isTheGlobalUIOptions)
            {
                // For a global block this block's options are stored as the global ones, and the
                // result returned by SetGlobalOptions is what the steps below use.
                options = registry.SetGlobalOptions(options, false);
            }

            // A single invalid option stops the whole block: no orientation, media URL or
            // rendering directive is applied. A global block has, however, already been stored
            // above.
            if (options.Any(i => !i.IsValidUIOption))
            {
                return Task.FromResult(false);
            }

            var orientation = options.FirstOrDefault(i => i.IsOrientation);
            if (orientation != null)
            {
                var interviewOrientation = ParseOrientation(orientation.Value);
                // None, which comes from an unrecognised value, leaves the context's required
                // orientation unchanged.
                if (interviewOrientation != InterviewOrientation.None)
                {
                    context.RequiredOrientation = interviewOrientation;
                }
            }

            // Media, track source and poster values are rewritten in place to URLs resolved
            // against the survey.
            foreach (var option in options.Where(i => i.IsMedia || i.IsTrackSource || i.IsMediaPoster))
            {
                option.Value = _mediaFileHelper.ResolveImageUrl(context.Survey, option.Value);
            }

            var screenBuilder = context.GetExtension<IScreenBuilder>();

            if (!isTheGlobalUIOptions)
            {
                // Outside a segment the options go to the matrix extensions; inside one they go to
                // the segment's current rendering directives container.
                var renderingDirectives =
                    screenBuilder.CurrentSegmentBuilder == null
                        ? screenBuilder.MatrixExtensions
                        : screenBuilder.CurrentSegmentBuilder.CurrentRenderingDirectivesContainer;

                // This block's options are placed ahead of any options already on the container.
                renderingDirectives.Options = renderingDirectives.Options != null
                    ? options.Select(i => i.ToKeyValuePair()).Concat(renderingDirectives.Options)
                    : options.Select(i => i.ToKeyValuePair());
            }

            return Task.FromResult(false);
        }

        private static bool IsGlobal(IExecutionContext context)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            return screenBuilder.CurrentSegmentBuilder == null && !screenBuilder.MatrixExtensions.ContainsMatrix;
        }

        private static InterviewOrientation ParseOrientation(string orientation)
        {
            // "device orientation" is matched first, ignoring case, and maps to Sensor. Other text
            // is parsed case-insensitively as an InterviewOrientation name, and anything that
            // cannot be parsed gives None.
            if (orientation.Equals("device orientation", StringComparison.OrdinalIgnoreCase))
            {
                return InterviewOrientation.Sensor;
            }

            if (Enum.TryParse(orientation, true, out InterviewOrientation res))
            {
                return res;
            }

            return InterviewOrientation.None;
        }
    }
}
