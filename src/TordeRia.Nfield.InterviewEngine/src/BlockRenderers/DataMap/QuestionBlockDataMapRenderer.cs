/*
 * Records a question in the data map, then renders its options, its sub-blocks and its
 * type-specific input items through the renderer registry. Dummy and language questions, forms
 * without any form item, and questions that AddQuestion rejects all stop early with false. For an
 * accepted question, the builder receives line and sequence numbers, then multi-answer field
 * details, then matrix header text, and only after that do the rendering steps run. Matrix
 * detection looks at the nearest enclosing repeat and checks whether its control block is a
 * matrix.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Question)]
    sealed internal class QuestionBlockDataMapRenderer : QuestionBlockRenderer
    {
        public QuestionBlockDataMapRenderer(IBlockRendererRegistry blockRendererRegistry, IBlockFinder blockFinder,
            IExpressionEvaluator expressionEvaluator, IPerformanceMeter performanceMeter)
            : base(blockRendererRegistry, blockFinder, expressionEvaluator, performanceMeter)
        {
        }

        protected override async Task<bool> RenderAsync(IQuestionBlock questionBlock, IExecutionContext context, CancellationToken cancellationToken)
        {
            var dataMapBuilder = context.GetExtension<IDataMapBuilder>();
            var executingBlocks = context.GetExtension<IExecutingBlockContainer>();

            var runtimeId = executingBlocks.GetRuntimeId(questionBlock);
            var currentRecordPosition = executingBlocks.GetCurrentRecordPosition(questionBlock);

            // The checks short-circuit, so AddQuestion is called only for questions that are not
            // dummy, language or empty-form questions; whitespace is reported only when the
            // question is not under a matrix-controlled repeat.
            if (
                IsDummyOrLanguageBlock(questionBlock) ||
                IsEmptyForm(questionBlock) ||
                !dataMapBuilder.AddQuestion(
                    runtimeId,
                    questionBlock.QuestionNumber,
                    questionBlock.QuestionVariable,
                    questionBlock.QuestionType,
                    currentRecordPosition,
                    questionBlock.Options,
                    (questionBlock.IsWhiteSpace && !IsUnderControlMatrix(questionBlock)),
                    questionBlock.IsDummy))
            {
                return false;
            }

            // Reached only when AddQuestion returned true.
            SetLineAndSequenceNumber(questionBlock, context, dataMapBuilder);
            HandleMulti(questionBlock, executingBlocks, dataMapBuilder);
            HandleMatrix(questionBlock, context, dataMapBuilder);

            // Handle Rendering
            await RenderUiRenderAndOptionsAsync(questionBlock, context, cancellationToken);
            await HandleAllSubBlocksAsync(questionBlock, context, cancellationToken);

            var typeRenderer = BlockRendererRegistry.GetRendererForQuestionType(questionBlock.QuestionType);
            // Question types without a registered input-item renderer are skipped by the
            // null-conditional call.
            typeRenderer?.RenderInputItems(questionBlock, context);

            return true;
        }

        private static void SetLineAndSequenceNumber(IQuestionBlock questionBlock, IExecutionContext context, IDataMapBuilder dataMapBuilder)
        {
            // A form sets its line number and increments the sequence only when UseButtonsUsed is
            // set. Other question types always set the line number and increment the sequence only
            // when LastActiveChange is not null.
            if (questionBlock.QuestionType == QuickCodeQuestionType.Form)
            {
                // Multiple batteries
                if (questionBlock.Options.HasFlag(QuestionnaireItemOptions.UseButtonsUsed))
                {
                    dataMapBuilder
                        .SetLineNumber(questionBlock.DataMapLineNumber(context))
                        .IncrementSequence(questionBlock.QuestionNumber);
                }
            }
            else
            {
                dataMapBuilder.SetLineNumber(questionBlock.DataMapLineNumber(context));
                if (questionBlock.LastActiveChange(context) != null)
                {
                    dataMapBuilder.IncrementSequence(questionBlock.QuestionNumber);
                }
            }
        }

        private static void HandleMulti(IQuestionBlock questionBlock, IExecutingBlockContainer executingBlocks, IDataMapBuilder dataMapBuilder)
        {
            if (questionBlock.Options.HasFlag(QuestionnaireItemOptions.MultipleAnswer) && questionBlock.MultiBlock != null)
            {
                var multiField = executingBlocks.GetCurrentRecordPosition(questionBlock.MultiBlock);
                // Without HasAnswerWidth, the fraction is the digit count of the field length: a
                // Length of 12 gives "12" and so a fraction of 2.
                var fraction = questionBlock.Options.HasFlag(QuestionnaireItemOptions.HasAnswerWidth)
                    ? multiField.Fraction
                    : (questionBlock.Field.Length.ToString().Length);

                // The multi field is flagged with the Ord option alongside its position and
                // length.
                dataMapBuilder.SetMultiField(multiField.Position, multiField.Length)
                    .AddQuestionOption(QuestionnaireItemOptions.Ord)
                    .SetFraction(fraction);
            }
        }

        private void HandleMatrix(IQuestionBlock questionBlock, IExecutionContext context, IDataMapBuilder dataMapBuilder)
        {
            var repeat = questionBlock.FindTypedParent<IRepeatBlock>();
            if (repeat != null)
            {
                var controlBlock = ((IControlBlockHolder)repeat).Control;
                // Header text is added only for a matrix-controlled repeat that contains no table
                // block; the predicate accepts any table, so any table inside the repeat
                // suppresses it.
                if (controlBlock is IMatrixBlock && repeat.FindElement<ITableBlock>(table => true) == null)
                {
                    // The table label comes from the category resolved for the matrix control
                    // block, evaluated in the current evaluator context.
                    var category = TableBlockDataMapRenderer.GetCategory(controlBlock, context);
                    var evaluatorContext = context.GetExtension<IEvaluatorContext>();
                    var tableText = category.GetTableLabel(evaluatorContext, _expressionEvaluator);
                    dataMapBuilder.AddMatrixHeaderText(tableText);
                }
            }
        }

        private bool IsDummyOrLanguageBlock(IQuestionBlock questionBlock)
        {
            return questionBlock.QuestionType == QuickCodeQuestionType.Dummy ||
                   questionBlock.QuestionType == QuickCodeQuestionType.Language;
        }

        private bool IsEmptyForm(IQuestionBlock questionBlock)
        {
            // A form counts as empty when the block finder locates no form item child under it.
            return questionBlock.QuestionType == QuickCodeQuestionType.Form && _blockFinder.FindTypedChildBlock<IFormItemBlock>(questionBlock) == null;
        }

        private bool IsUnderControlMatrix(IQuestionBlock questionBlock)
        {
            var repeat = questionBlock.FindTypedParent<IRepeatBlock>();
            var repeatControl = repeat as IControlBlockHolder;
            return repeatControl != null && repeatControl.Control is IMatrixBlock;
        }
    }
}
