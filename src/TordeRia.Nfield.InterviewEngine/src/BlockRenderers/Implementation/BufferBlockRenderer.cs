/*
 * Renders a buffer block by turning it into another block and passing that block to whatever
 * renderer the registry holds for its type. When the buffer names a variable, the finalizer builds
 * the block. Otherwise the code looks up the answer to the referenced question in the interview's
 * question data. If that answer is empty it falls back to the "-ub" entry, converts the result to
 * text through the answer helper, and wraps it in a simple text block. The renderer returns false,
 * so it never tells its caller to stop.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

    /// <summary>
    /// The attribute links this renderer to BlockType.Buffer, so the registry can find it by that
    /// block type.
    /// </summary>
    [BlockRendererDefinition(BlockType.Buffer)]
    internal class BufferBlockRenderer : BlockRendererBase<IBufferBlock>
    {
        private readonly IBlockRendererRegistry _blockRendererRegistry;

        private readonly IFinalizeBufferBlock _finalizeBufferBlock;

        private readonly IDynamicBlockFactory _dynamicBlockFactory;

        private readonly IBlockFinder _blockFinder;

        private readonly IAnswerHelper _answerHelper;

        protected virtual string ResponseText { get; set; }

        public BufferBlockRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IFinalizeBufferBlock finalizeBufferBlock,
            IDynamicBlockFactory dynamicBlockFactory,
            IBlockFinder blockFinder,
            IAnswerHelper answerHelper)
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, nameof(blockRendererRegistry));
            Ensure.ArgumentNotNull(finalizeBufferBlock, nameof(finalizeBufferBlock));
            Ensure.ArgumentNotNull(dynamicBlockFactory, nameof(dynamicBlockFactory));
            Ensure.ArgumentNotNull(blockFinder, nameof(blockFinder));
            Ensure.ArgumentNotNull(answerHelper, nameof(answerHelper));

            _blockRendererRegistry = blockRendererRegistry;
            _finalizeBufferBlock = finalizeBufferBlock;
            _dynamicBlockFactory = dynamicBlockFactory;
            _blockFinder = blockFinder;
            _answerHelper = answerHelper;
        }

        /// <summary>
        /// The bool from the inner renderer is awaited but dropped, so this method returns false
        /// whatever the rendered block reports.
        /// </summary>
        protected override async Task<bool> RenderAsync(IBufferBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, nameof(block));
            Ensure.ArgumentNotNull(context, nameof(context));

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            IBlock blockToRender;
            // A variable reference takes precedence over the question number argument. In the
            // question path, the text is formatted with "{0:0}". Because the argument is a string,
            // that specifier has no effect, and a null becomes an empty string.
            if (block.VariableReference != null)
            {
                // The finalizer gets the dynamic block factory so that it can build the block to
                // render from the buffer and the evaluator context.
                blockToRender = _finalizeBufferBlock.GetFinalizedBufferValue(block, evaluatorContext, _dynamicBlockFactory);
            }
            else
            {
                // response by question name
                // If response value is not text, for example if question is is string type and is not found in current response set, then nothing will be returned.
                // Empty string will be returned by the following call in such situation.
                var responseText = GetQuestionAnswerText(block, context);

                // Use InvariantCulture to render the ints properly (the values of the ints are NOT reset).
                blockToRender = _dynamicBlockFactory.CreateSimpleTextBlock(block.Document, string.Format(CultureInfo.InvariantCulture, "{0:0}", responseText), false);
            }

            // The renderer is chosen from the type of the built block, not from the buffer itself;
            // a simple text block, for example, goes to the text block renderer.
            var blockRenderer = _blockRendererRegistry.GetRendererForBlockType(blockToRender.BlockType);
            await blockRenderer.RenderAsync(blockToRender, context, cancellationToken);
            return false;
        }

        /// <summary>
        /// Looks up the question the buffer refers to, then reads its stored response by runtime
        /// id. The answer helper converts that raw text to display text, and a null from the helper
        /// becomes null here.
        /// </summary>
        private string GetQuestionAnswerText(IBufferBlock block, IExecutionContext context)
        {
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            // Resolves the question number from the buffer's argument and searches in the current
            // language, possibly falling back to a base question.
            var question = _blockFinder.FindQuestionOrBaseQuestion(block, block.QuestionNumberArgument.GetQuestionNumber(), variableValuesHelper.CurrentLanguage, false);
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            // The runtime id, not the question number, is the key into the interview question
            // data, so both lookups below depend on it.
            var questionRuntimeId = executingBlockContainer.GetRuntimeId(question);

            // check if such question exist in response data
            var interviewQuestionData = context.GetExtension<IInterviewQuestionData>();
            // Find can return null when the question has no stored response; the null-conditional
            // switch below handles that.
            var responseQuestion = interviewQuestionData.Find(questionRuntimeId);
            // Codes answers give their first code only: codes 3 and 7 give "3", and no codes give
            // an empty string. Text, multi-line text and date answers give their text value. Any
            // other type, or a missing response, gives an empty string.
            string responseText = responseQuestion?.DataType switch
            {
                QuestionDataType.Codes => responseQuestion.Codes.Any() ? responseQuestion.Codes.FirstOrDefault().ToString() : string.Empty,
                QuestionDataType.Text or QuestionDataType.TextML or QuestionDataType.Datetime => responseQuestion.TextValue,
                _ => string.Empty
            };

            // Use UserBufferAnswer if Original response is empty
            if(string.IsNullOrEmpty(responseText))
            {
                // The fallback key is the runtime id with "-ub" appended, for example "Q5-ub". If
                // that entry is also missing, responseText becomes null.
                responseText = interviewQuestionData.Find(questionRuntimeId + "-ub")?.TextValue;
            }

            // try to get this response as text
            return _answerHelper.GetValueForAnswerAsText(question, context, responseText, false)?.ToString();
        }
    }

}
