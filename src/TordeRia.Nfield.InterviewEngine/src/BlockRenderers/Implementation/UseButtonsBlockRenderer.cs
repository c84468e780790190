/*
 * Turns a use buttons block into one user button per response in a referenced category list.
 * RenderAsync registers question data for the enclosing question and resolves the list name. It
 * prefers the list for the current language, falls back to the default one, and then adds a
 * constraint and a button for each response block. The array question type members are thin:
 * CreateDataItem delegates to the question data factory, and both input item methods do nothing.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.UseButtons)]
    internal sealed class UseButtonsBlockRenderer : CompoundBlockRendererBase<IUseButtonsBlock>, IQuestionTypeUseButtonsItemRenderer
    {
        private readonly IArgumentHelper _argumentHelper;
        private readonly IBlockFinder _blockFinder;
        private readonly IQuestionDataFactory _questionDataFactory;

        /// <summary>Initializes a new instance of the <see cref="UseButtonsBlockRenderer" /> class.</summary>
        public UseButtonsBlockRenderer(IBlockRendererRegistry blockRendererRegistry,
                                       IArgumentHelper argumentHelper,
                                       IBlockFinder blockFinder,
                                       IQuestionDataFactory questionDataFactory)            
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(questionDataFactory, "questionDataFactory");
            
            _argumentHelper = argumentHelper;
            _blockFinder = blockFinder;
            _questionDataFactory = questionDataFactory;
        }

        // Array question type
        public IQuestionData CreateDataItem(string id, IField recordPosition)
        {
            return _questionDataFactory.CreateQuestionDataUseButtons(id, recordPosition);
        }

        // Array question type
        public Task RenderCompoundInputItemsAsync(IFormItemBlock block, IFormItemBlock baseBlock, IExecutionContext context, string javaScriptExpression, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        // Array question type
        public void RenderInputItems(IQuestionBlock block, IExecutionContext context)
        {
            // do nothing
        }

        protected override Task<bool> RenderAsync(IUseButtonsBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var formItemBlock = block.FindTypedParent<IQuestionBlock>();
            // The runtime id of the enclosing question block is the base of every id built below.
            var runTimeId = executingBlockContainer.GetRuntimeId(formItemBlock);

            var variables = context.GetExtension<IVariableValuesHelper>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            var interviewQuestion = context.GetExtension<IInterviewQuestionData>();
            var position = context.GetExtension<IPosition>();

            // Create question data
            var executionBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var currentRecordPosition = executionBlockContainer.GetCurrentRecordPosition(block);
            // The data item id is the runtime id with "-ub" appended, e.g. Q1-ub for runtime id
            // Q1. It is registered with the current change history before any list lookup, so it
            // exists even when no list is found.
            var question = CreateDataItem($"{runTimeId}-ub", currentRecordPosition);
            interviewQuestion.Add(question, position.Current.ChangeHistory);

            // Determine reference list name
            string name = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.ListReferenceArgument);

            // Find list based on name; without a list for the current language the default
            // language list is used.
            var listBlock = _blockFinder.FindCategoryList(block, name, variables.CurrentLanguage)
                ?? _blockFinder.FindCategoryList(block, name);

            // A missing list leaves listChild null and the loop does not run; the walk also stops
            // at the first sibling whose Element is null.
            var listChild = listBlock?.FirstChild;
            while (listChild?.Element != null)
            {
                var response = listChild.Element as IResponseBlock;
                // Children that are not response blocks are passed over without a button.
                if (response != null)
                {
                    // The current response is set on the shared evaluator context for each
                    // response, and it stays at the last one after the loop.
                    evaluatorContext.CurrentResponseBlock = response;
                    // The label is the text of the first display text child, which must be a
                    // SimpleTextBlock for the cast to succeed.
                    var label = ((SimpleTextBlock)response.DisplayText.FirstChild).Text;
                    var code = response.ResponseCode;
                    // Invariant culture keeps ids and constraint values the same in any culture.
                    // For runtime id Q1, code 3 and label Yes, the button is User-Q1-3 and the
                    // constraint value is 3;Yes.
                    var buttonName = string.Format(CultureInfo.InvariantCulture, "User-{0}-{1}", runTimeId, code);

                    var screenBuilder = context.GetExtension<IScreenBuilder>();
                    ISegmentBuilder segmentBuilder = screenBuilder.CurrentSegmentBuilder;
                    segmentBuilder.AddConstraint(segmentBuilder.CurrentGroupBuilder, ConstraintName.UserButton, string.Format(CultureInfo.InvariantCulture, "{0};{1}", code, label));
                    segmentBuilder.AddButtons(new[] { ButtonDefinition.CreateUserButton(buttonName, label) });
                }

                listChild = listChild.NextSibling;
            }

            return Task.FromResult(false);
        }
    }
}
