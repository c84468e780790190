/*
 * Copies an answer from the current answer history into a questionnaire variable when a save block
 * runs, and never renders anything itself. Render asks DetermineAnswer for the value.
 * DetermineAnswer has GetAnswer look the answer up by runtime id, then converts it to fit the
 * target variable: a double for non-text variables, raw text for non-category answers, or readable
 * text for category answers. GetCategoryAnswerAsText produces that readable text from a category,
 * an open-text answer or a button label. Render then evaluates the array index and writes the
 * value through the variable values helper.
 */
using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    /// <summary>
    /// Block renderer for the save block
    /// </summary>
    [BlockRendererDefinition(BlockType.Save)]
    internal sealed class SaveBlockRenderer : BlockRendererBase<ISaveBlock>
    {
        private readonly IDynamicBlockFactory _dynamicBlockFactory;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveBlockRenderer" /> class.
        /// </summary>
        /// <param name="dynamicBlockFactory">The dynamic block factory.</param>
        /// <param name="expressionEvaluator">The expression evaluator.</param>
        /// <param name="currentAnswerHelper">The current answer helper.</param>
        /// <exception cref="System.ArgumentNullException">dynamicBlockFactory</exception>
        public SaveBlockRenderer(IDynamicBlockFactory dynamicBlockFactory, IExpressionEvaluator expressionEvaluator, ICurrentAnswerHelper currentAnswerHelper)
        {
            Ensure.ArgumentNotNull(dynamicBlockFactory, "dynamicBlockFactory");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");

            _dynamicBlockFactory = dynamicBlockFactory;
            _expressionEvaluator = expressionEvaluator;
            _currentAnswerHelper = currentAnswerHelper;
        }

        /// <summary>
        /// Renders the specified block.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="context">The context.</param>
        /// <returns>True if the renderer renders an entire route; false otherwise.</returns>
        protected override bool Render(ISaveBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // A null answer means nothing was found in the current answer history; the variable is
            // then left unchanged and the block still returns false.
            var answerValue = DetermineAnswer(block, context);
            if (answerValue != null)
            {
                var runtimeContext = context.GetExtension<IEvaluatorContext>();
                // The array index is an expression evaluated against the evaluator context each
                // time the block runs, so the element written can depend on earlier answers.
                var evaluationResult = _expressionEvaluator.EvaluateArgument(block.VariableReference.ArrayIndex, runtimeContext, null);

                // The cast truncates toward zero, so an index that evaluates to 2.7 writes element
                // 2.
                var arrayIndex = (int)evaluationResult.ToDouble();

                var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
                variableValuesHelper.SetVariableValue(block.VariableReference.Index, arrayIndex, answerValue);
            }
            return false;
        }

        private object DetermineAnswer(ISaveBlock block, IExecutionContext context)
        {
            var answerValue = GetAnswer(block, context);
            if (answerValue == null)
            {
                return null;
            }

            var runtimeContext = context.GetExtension<IEvaluatorContext>();

            var variableDefinition = runtimeContext.GetVariableDefinition(block.VariableReference.Index);

            // Any non-text variable receives the answer converted to a double through the string
            // evaluator result, whatever the question type, so a stored answer of "3" becomes 3.0.
            if (variableDefinition.VariableType != VariableType.Text)
            {
                return new StringExpressionEvaluatorResult(answerValue).ToDouble();
            }

            // Text variables take non-category answers verbatim; only category answers, which are
            // stored as a category number, are translated into text.
            if (block.Question.QuestionType != QuickCodeQuestionType.Category)
            {
                return answerValue;
            }

            return GetCategoryAnswerAsText(block, answerValue, context);
        }

        private string GetAnswer(ISaveBlock block, IExecutionContext context)
        {
            // With VarSetFilled the answer is looked up under the save block's own runtime id;
            // otherwise it is looked up under the form item when the save block has one, and else
            // under its question.
            var isVarSetfilled = (block.Question.Options.HasFlag(QuestionnaireItemOptions.VarSetFilled));
            var sourceBlock = isVarSetfilled ? block : (block.FormItem != null ? block.FormItem : block.Question);
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var runtimeId = executingBlockContainer.GetRuntimeId(sourceBlock);
            var answerHistory = context.GetExtension<IAnswerHistory>();

            // Only the current entry of the answer history is searched, and the question type is
            // passed along with the runtime id.
            return _currentAnswerHelper.FindAnswerValueStartingWithId(runtimeId, answerHistory.Current, block.Question.QuestionType);
        }

        private static IButtonBlock GetButtonBlock(IBlock sourceBlock, string responseId, IExecutingBlockContainer executingBlockContainer)
        {
            // Only direct children are searched, in document order; the first button whose runtime
            // id equals the response id is returned, and null if none matches.
            for (var block = sourceBlock.FirstChildElement; block != null; block = block.NextSiblingElement)
            {
                if (block.BlockType == BlockType.ButtonItem)
                {
                    var buttonBlock = (IButtonBlock)block;
                    var buttonIdString = executingBlockContainer.GetRuntimeId(buttonBlock);
                    if (buttonIdString == responseId)
                    {
                        return buttonBlock;
                    }
                }
            }

            return null;
        }

        private static string GetTextOfButton(IButtonBlock buttonBlock)
        {
            // A usable button has a text element as its first child, and that element has a simple
            // text block as its first child; any other shape, or a null button, yields an empty
            // string, which the caller treats as no label.
            if (buttonBlock != null)
            {
                var buttonContentBlock = buttonBlock.FirstChildElement;

                if (buttonContentBlock != null && buttonContentBlock.BlockType == BlockType.TextElement)
                {
                    var text = buttonContentBlock.FirstChildElement as ISimpleTextBlock;

                    if (text != null)
                    {
                        return text.Text;
                    }
                }
            }

            return string.Empty;
        }

        private static IQuestionBlock GetQuestionBlockInLanguage(ISaveBlock sourceBlock, string langauge)
        {
            // Finds the question with the same number in the requested language through the
            // enclosing INewBlock; if the parent, the language or the question is missing, it
            // falls back to the save block's own question.
            var formBlock = sourceBlock.FindTypedParent<INewBlock>();
            if (formBlock != null)
            {
                var languageItem = formBlock.FindLanguage(langauge);
                if (languageItem != null)
                {
                    var question = languageItem.FindQuestion(sourceBlock.Question.QuestionNumber);
                    if (question != null)
                    {
                        return question;
                    }
                }
            }

            return sourceBlock.Question;
        }

        private object GetCategoryAnswerAsText(ISaveBlock sourceBlock, string answer, IExecutionContext context)
        {
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

            var questionNumber = sourceBlock.Question.QuestionNumber;
            // int.Parse with the invariant culture throws FormatException unless the answer is an
            // integer string, so category answers must be stored as plain numbers.
            var index = int.Parse(answer, CultureInfo.InvariantCulture);

            var runtimeContext = context.GetExtension<IEvaluatorContext>();

            // Joins the question's runtime id and the answer: runtime id Q1 with answer "3" gives
            // "Q1-3", which is the id that button runtime ids are compared against below.
            var fullAnswer = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", executingBlockContainer.GetRuntimeId(sourceBlock.Question), answer);

            var category = runtimeContext.FindCategory(questionNumber, index);

            // If no category has this number, the answer may come from a button, so its label is
            // looked up in the current language; if no button matches or its label is blank, the
            // id itself, such as "Q1-3", is saved.
            if (category == null)
            {
                var questionBlock = GetQuestionBlockInLanguage(sourceBlock, variableValuesHelper.CurrentLanguage);
                var buttonAnswer = GetButtonAnswerAsText(questionBlock, fullAnswer, executingBlockContainer);

                if (!string.IsNullOrWhiteSpace(buttonAnswer))
                {
                    return buttonAnswer;
                }

                return fullAnswer;
            }
            else
            {
                // Ordinary categories save a copy of their category text, built by the dynamic
                // block factory with the evaluator context.
                if (!category.Options.HasFlag(ResponseBlockOptions.ExplicitOpen))
                {
                    return _dynamicBlockFactory.CreateCopyOfCategoryText(category, runtimeContext);
                }
                else
                {
                    // Explicit-open categories save the typed open text instead, which is stored
                    // under the category id plus "-open", for example "Q1-3-open".
                    var runtimeId = string.Format(CultureInfo.InvariantCulture, "{0}-open", fullAnswer);
                    var answerHistory = context.GetExtension<IAnswerHistory>();

                    return _currentAnswerHelper.FindAnswerValue(runtimeId, answerHistory.Current);
                }
            }
        }

        private static string GetButtonAnswerAsText(IQuestionBlock questionBlock, string responseId, IExecutingBlockContainer executingBlockContainer)
        {
            var answerText = GetButtonBlock(questionBlock, responseId, executingBlockContainer);
            return GetTextOfButton(answerText);
        }
    }
}
