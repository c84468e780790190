/*
 * Turns interview block arguments into question data, variable values and code lists, and writes
 * values back to them. Question and form-item arguments are found through the block finder and
 * mapped to a runtime id by the executing block container. That id is then looked up in the
 * interview's question data, where the entry can be created on demand. Variable-reference
 * arguments are written through the variable values helper, and expression arguments are evaluated
 * with the evaluator context. Interview-specific state comes from extensions of the execution
 * context on each call, so the singleton itself holds only its injected services.
 */
using System.Collections.Generic;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.Extensions;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{

    [BindingAttribute(typeof(IArgumentHelper), Behavior = BindingBehavior.Singleton)]
    class ArgumentHelper : IArgumentHelper
    {
        private readonly IBlockFinder _blockFinder;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IQuestionTypeInputItemRendererRegistry _inputItemRendererRegistry;
        /// <summary>
        /// Copies block results before they are stored in variables, and finalizes blocks before
        /// they are turned into text.
        /// </summary>
        private readonly IDynamicBlockFactory _dynamicBlockFactory;

        public ArgumentHelper(IBlockFinder blockFinder, IExpressionEvaluator expressionEvaluator, IQuestionTypeInputItemRendererRegistry inputItemRendererRegistry, IDynamicBlockFactory dynamicBlockFactory)
        {
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(inputItemRendererRegistry, "inputItemRendererRegistry");
            Ensure.ArgumentNotNull(dynamicBlockFactory, "dynamicBlockFactory");

            _blockFinder = blockFinder;
            _expressionEvaluator = expressionEvaluator;
            _inputItemRendererRegistry = inputItemRendererRegistry;
            _dynamicBlockFactory = dynamicBlockFactory;
        }

        /// <summary>
        /// Variable references are written at their evaluated array index. Any other argument is
        /// treated as a question: its data is created if missing, and the value is set and recorded
        /// in the current position's change history.
        /// </summary>
        public void SetArgumentValue(IBlock block, IExecutionContext context, IArgument argument, double value)
        {
            if (argument.ArgumentType == ArgumentType.VariableReference)
                SetVariableArgumentValue(context, argument as IVariableReferenceArgument, value);
            else
                SetDataArgumentValue(block, context, argument, value);
        }

        private void SetDataArgumentValue(IBlock block, IExecutionContext context, IArgument argument, double value)
        {
            IPosition position = context.GetExtension<IPosition>();
            GetQuestionData(block, context, argument, true).SetValue(value, position.Current.ChangeHistory);
        }

        private void SetVariableArgumentValue(IExecutionContext context, IVariableReferenceArgument variable, object value)
        {
            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
            IVariableValuesHelper variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

            // The array index is itself an argument; its evaluated double is truncated by the
            // cast, so 2.7 becomes 2.
            int arrayIndex = (int) _expressionEvaluator.EvaluateArgument(variable.ArrayIndex, evaluatorContext).ToDouble();
            variableValuesHelper.SetVariableValue(variable.Index, arrayIndex, value);
        }

        /// <summary>
        /// Form-item arguments name a specific item of a form; every other argument type is handled
        /// as a question number.
        /// </summary>
        private IInputItem FindInputItem(IBlock block, IArgument argument)
        {
            if (argument.ArgumentType == ArgumentType.QuestionFormItem)
                return FindInputItem(block, argument as IQuestionFormItemArgument);
            return FindInputItem(block, argument as IQuestionNumberArgument);
        }

        private IInputItem FindInputItem(IBlock block, IQuestionNumberArgument question)
        {
            IInputItem inputItem = _blockFinder.FindQuestion(block, question.QuestionNumber, null, true);

            // A form question keeps its data in its items, so a bare question number that refers
            // to a form resolves to form item 1.
            if (inputItem != null && inputItem.QuestionType == QuickCodeQuestionType.Form)
                inputItem = _blockFinder.FindQuestionFormItem(block, question.QuestionNumber, 1);

            return inputItem;
        }

        private IInputItem FindInputItem(IBlock block, IQuestionFormItemArgument formItem)
        {
            return _blockFinder.FindQuestionFormItem(block, formItem.QuestionNumber, formItem.FormItemReference);
        }

        /// <summary>
        /// Stores the evaluated source according to the target variable's declared type. Numeric
        /// variables get the double value, block results are stored as a copy made by the dynamic
        /// block factory, and anything else stores the evaluator result object itself.
        /// </summary>
        public void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, IArgument value)
        {
            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
            VariableType variableType = evaluatorContext.GetVariableDefinition(variable.Index).VariableType;
            IExpressionEvaluatorResult expressionEvaluatorResult = _expressionEvaluator.EvaluateArgument(value, evaluatorContext);

            if (variableType == VariableType.Numeric)
            {
                SetVariableArgumentValue(context, variable, expressionEvaluatorResult.ToDouble());
                return;
            }
            var blockExpressionResult = expressionEvaluatorResult as IBlockEvaluatorResult;
            if (blockExpressionResult != null)
            {
                SetVariableArgumentValue(context, variable, _dynamicBlockFactory.CreateCopy(blockExpressionResult.Block, evaluatorContext));
                return;
            }

            SetVariableArgumentValue(context, variable, expressionEvaluatorResult);
        }

        /// <summary>
        /// Lookup only: returns null when no data exists yet for the question's runtime id.
        /// </summary>
        public IQuestionData GetQuestionData(IBlock block, IExecutionContext context, IQuestionNumberArgument question)
        {
            return GetQuestionData(block, context, question, false);
        }

        /// <summary>
        /// Creates and registers empty data when none exists, so callers can write to a question
        /// that has not been visited.
        /// </summary>
        public IQuestionData GetOrCreateQuestionData(IBlock block, IExecutionContext context, IArgument argument)
        {
            return GetQuestionData(block, context, argument, true);
        }

        /// <summary>
        /// Data is keyed by the runtime id that the executing block container assigns to the input
        /// item, not by the question number.
        /// </summary>
        private IQuestionData GetQuestionData(IBlock block, IExecutionContext context, IArgument argument, bool createIfNotFound)
        {
            IInputItem inputItem = FindInputItem(block, argument);

            IExecutingBlockContainer executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            string runtimeId = executingBlockContainer.GetRuntimeId(inputItem);

            IInterviewQuestionData interviewQuestionData = context.GetExtension<IInterviewQuestionData>();
            IQuestionData existing = interviewQuestionData.Find(runtimeId);
            if (existing == null && createIfNotFound)
            {
                // New data is built by the renderer registered for the question's type. The
                // post-code flag comes from the item's options and the key field from the
                // container's current record position.
                IQuestionTypeInputItemRenderer questionTypeInputItemRenderer = _inputItemRendererRegistry.GetRendererForQuestionType(inputItem.QuestionType);
                bool allQuestionIsPostCode = (inputItem.Options & InputOption.PostCode) != 0;

                IPosition position = context.GetExtension<IPosition>();

                IField keyField = executingBlockContainer.GetCurrentRecordPosition(inputItem);
                existing = questionTypeInputItemRenderer.CreateDataItem(runtimeId, keyField, inputItem.QuestionType, allQuestionIsPostCode);

                // The addition is recorded in the current position's change history along with the
                // new data item.
                interviewQuestionData.Add(existing, position.Current.ChangeHistory);
            }
            return existing;
        }

        /// <summary>
        /// Question-number arguments read the codes stored for that question; any other argument is
        /// evaluated as an expression and its result values are used.
        /// </summary>
        public IEnumerable<int> GetArgumentCodes(IBlock block, IExecutionContext context, IArgument argument)
        {
            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();

            if (argument.ArgumentType != ArgumentType.QuestionNumber)
                return GetArgumentCodes(evaluatorContext, argument as IExpressionArgument);
            return GetArgumentCodes(block, context, argument as IQuestionNumberArgument);
        }

        private IEnumerable<int> GetArgumentCodes(IBlock block, IExecutionContext context, IQuestionNumberArgument question)
        {
            IQuestionData data = GetQuestionData(block, context, question);
            // An unvisited question yields an empty list rather than null; otherwise the codes are
            // copied into a new list, so callers do not iterate the stored collection.
            if (data == null)
                return new List<int>();
            return new List<int>(data.Codes);
        }

        private IEnumerable<int> GetArgumentCodes(IEvaluatorContext context, IExpressionArgument expression)
        {
            return _expressionEvaluator.EvaluateArgument(expression, context).Values;
        }


        /// <summary>
        /// Returns the evaluator's plain string form, whereas GetTextArgumentValue first finalizes
        /// block results through the dynamic block factory.
        /// </summary>
        public string GetArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument)
        {
            return _expressionEvaluator.EvaluateArgument(argument, evaluatorContext).ToString();
        }

        public string GetTextArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument)
        {
            IExpressionEvaluatorResult expressionAsText = _expressionEvaluator.EvaluateArgument(argument, evaluatorContext);

            var blockAsText = expressionAsText as IBlockEvaluatorResult;
            if (blockAsText != null)
                return blockAsText.FinalizeBlock(_dynamicBlockFactory, evaluatorContext).ToString();

            return expressionAsText.ToString();
        }

        /// <summary>
        /// Copies values one by one into an array variable whose definition is read from the
        /// questionnaire's variable table. Copying stops at the array length, so surplus values are
        /// dropped, and a shorter sequence leaves the remaining elements unchanged.
        /// </summary>
        public void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, IEnumerable<object> values)
        {
            IVariableValuesHelper variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            IVariableDefinition variableDefinition =  context.Survey.Questionnaire.VariableTable[variable.Index];

            // Target array length is lower of array length of target and length of values being copied.                
            int targetLength = variableDefinition.ArrayLength;
            
            // Note that index for variables are base 1.
            int index = System.Math.Min(1, targetLength);
            
            // Example: with an array length of 3 and five values, indices 1, 2 and 3 are written,
            // and the loop breaks when the index reaches 4.
            foreach (var value in values)
            {
                // The set value methods throws exception hard if you go outside the array.
                if (index > targetLength)
                    break;

                // Do the actual copy
                variableValuesHelper.SetVariableValue(variable.Index, index, @value);
                index++;
            }

        }
    }
}
