/*
 * Decides whether a response item is shown, and is bound to IResponseBlockControl as a singleton.
 * The filter helper from the execution context is consulted first, and a filtered response code is
 * excluded at once. Otherwise the enclosing question block is found and resolved to itself or its
 * base question, and that block serves as the control holder. The response checked against it is
 * the block's BaseResponseBlock, not the block that was passed in.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [Binding(typeof (IResponseBlockControl), Behavior = BindingBehavior.Singleton)]
    internal class ResponseBlockControl : IResponseBlockControl
    {
        private readonly IBlockFinder _blockFinder;
        private readonly IControlHandler _controlHandler;

        public ResponseBlockControl(IBlockFinder blockFinder, IControlHandler controlHandler)
        {
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");

            _blockFinder = blockFinder;
            _controlHandler = controlHandler;
        }

        public ControlItemType ShouldDisplay(IResponseBlock responseBlock, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(responseBlock, "responseBlock");
            Ensure.ArgumentNotNull(context, "context");

            var filterHelper = context.GetExtension<IFilterHelper>();
            if (filterHelper.ShouldExclude(responseBlock.ResponseCode))
            {
                return ControlItemType.Exclude;
            }

            // The response is expected to lie inside a question block, since the found parent's
            // QuestionNumber is read directly.
            var parentBlock = _blockFinder.FindParentQuestionBlock(responseBlock, context);
            var questionBlock = responseBlock.BaseResponseBlock;
            var sourceBlock = _blockFinder.FindQuestionOrBaseQuestion(parentBlock, parentBlock.QuestionNumber);
            var exclusion = ExcludeThisItem(context, questionBlock, sourceBlock);
            return exclusion;
        }

        /// <summary>
        /// When HasFlags reports the NoControl and NoHide options, the control check is skipped and
        /// the item is always included.
        /// </summary>
        private ControlItemType ExcludeThisItem(IExecutionContext context, IResponseBlock block, IBlock questionBlock)
        {
            var skipControls = block.Options.HasFlags(new[] { QuestionnaireItemOptions.NoControl, QuestionnaireItemOptions.NoHide });
            if (!skipControls)
            {
                // The response code is passed as the item to test, so controls act per response.
                var exclude = _controlHandler.ExcludeThisItem(context, questionBlock as IControlBlockHolder, block, block.ResponseCode);

                // An excluded item that starts a group passes its start-group marker to the
                // current segment builder, so the group start is carried over rather than dropped
                // with the hidden item.
                if (exclude == ControlItemType.Exclude && block.Options.HasFlag(QuestionnaireItemOptions.StartGroup))
                {
                    var screenBuilder = context.GetExtension<IScreenBuilder>();
                    screenBuilder.CurrentSegmentBuilder.TransferUnrenderedStartGroup();
                }

                return exclude;
            }

            return ControlItemType.Include;
        }
    }
}
