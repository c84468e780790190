/*
 * Applies a save block to the variable values during the data map pass. The target index comes
 * from the reference's array index expression, with 1 as the default. A response-block source
 * stores that category's code, or its text for text variables. Any other source stores
 * Variable.InterviewDependentValue.
 */
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.DataMap
{
    [DataMapRendererDefinition(BlockType.Save)]
    internal sealed class SaveBlockDataMapRenderer : BlockRendererBase<ISaveBlock>
    {
        /// <summary>
        /// Produces the copy of the category text that is saved into text variables.
        /// </summary>
        private readonly IDynamicBlockFactory _dynamicBlockFactory;
        private readonly IExpressionEvaluator _expressionEvaluator;

        public SaveBlockDataMapRenderer(IDynamicBlockFactory dynamicBlockFactory, IExpressionEvaluator expressionEvaluator)
        {
            _dynamicBlockFactory = dynamicBlockFactory;
            _expressionEvaluator = expressionEvaluator;
        }

        protected override Task<bool> RenderAsync(ISaveBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            // When the evaluator returns null the index falls back to 1; otherwise the double is
            // cast to int, which truncates toward zero, so 2.7 gives index 2.
            var evaluatorResult = _expressionEvaluator.EvaluateArrayIndex(block.VariableReference.ArrayIndex, evaluatorContext);
            var index = (int)(evaluatorResult?.ToDouble() ?? 1);
            {
                // Only a response-block source yields a concrete value here; every other source
                // kind is recorded with the interview-dependent marker instead.
                if (block.Source is IResponseBlock responseBlock)
                {
                    var variable = evaluatorContext.GetVariableDefinition(block.VariableReference.Index);
                    var valueToSave = GetCategoryValue(context, variable, responseBlock);

                    variableValuesHelper.SetVariableValue(block.VariableReference.Index, index, valueToSave);
                }
                else
                {
                    variableValuesHelper.SetVariableValue(block.VariableReference.Index, index, Variable.InterviewDependentValue);
                }
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// Non-text variables receive the response code as a double, so code 3 is saved as 3.0.
        /// Text variables receive a copy of the category text built from BaseResponseBlock, not
        /// from the block itself, with trailing whitespace removed.
        /// </summary>
        private object GetCategoryValue(IExecutionContext context, IVariableDefinition variable, IResponseBlock responseBlock)
        {
            if (variable.VariableType != VariableType.Text)
            {
                return (double)responseBlock.ResponseCode;
            }

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var copyOfCategoryText = _dynamicBlockFactory.CreateCopyOfCategoryText(responseBlock.BaseResponseBlock, evaluatorContext);
            var copyText = copyOfCategoryText.ToString().TrimEnd();
            return copyText;
        }
    }
}
