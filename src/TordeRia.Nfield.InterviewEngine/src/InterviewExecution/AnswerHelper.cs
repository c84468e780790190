/*
 * Turns a stored answer into display text for a question. GetValueForAnswerAsText passes answers
 * to non-code questions through unchanged and sends category codes to GetCategoryAnswerAsText.
 * That method looks up the category's response block through the evaluator context and then picks
 * one text source: the list behind a use-buttons block, a button whose runtime id matches the
 * answer, the open text that was typed, or the category's own text. The helpers read what they
 * need from the execution context's extensions and keep no state of their own.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using System.Linq;
    using BlockRenderers;
    using BlockRenderers.Implementation;
    using DependencyInjection;
    using QuickCode;
    using QuickCode.Implementation;
    using Implementation;
    using System;
    using System.Globalization;

    [Binding(typeof(IAnswerHelper), Behavior = BindingBehavior.Singleton)]
    internal class AnswerHelper : IAnswerHelper
    {
        private readonly IBlockFinder _blockFinder;
        private readonly IDynamicBlockFactory _dynamicBlockFactory;
        private readonly IArgumentHelper _argumentHelper;

        public AnswerHelper(
            IBlockFinder blockFinder,
            IDynamicBlockFactory dynamicBlockFactory,
            IArgumentHelper argumentHelper)
        {
            _blockFinder = blockFinder;
            _dynamicBlockFactory = dynamicBlockFactory;
            _argumentHelper = argumentHelper;
        }

        /// <summary>
        /// A null or empty answer gives string.Empty. For a code question the answer must parse as
        /// an integer in invariant culture, or int.Parse throws. isArrayReference is passed on; it
        /// skips the language lookup and the open-text lookup.
        /// </summary>
        public object GetValueForAnswerAsText(
            IQuestionBlock block, 
            IExecutionContext context, 
            string answer,
            bool isArrayReference)
        {
            if (string.IsNullOrEmpty(answer))
            {
                return string.Empty;
            }

            // For a Language question, category lookups use the question found by number with a
            // null language argument instead of the Language block itself.
            var sourceBlock = block.QuestionType == QuickCodeQuestionType.Language
                ? _blockFinder.FindQuestion(block, block.QuestionNumber, null)
                : block;

            if (sourceBlock.QuestionType != QuickCodeQuestionType.Codes)
            {
                return answer;
            }

            var category = int.Parse(answer, CultureInfo.InvariantCulture);

            return GetCategoryAnswerAsText(sourceBlock, category, context, isArrayReference);
        }

        private object GetCategoryAnswerAsText(
            IQuestionBlock sourceBlock,
            int category,
            IExecutionContext context,
            bool isArrayReference)
        {
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            var questionNumber = sourceBlock.QuestionNumber;
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var sourceRuntimeId = executingBlockContainer.GetRuntimeId(sourceBlock);
            // The response id joins the runtime id and the code, so runtime id "Q1" with category
            // 3 gives "Q1-3". Button runtime ids and open answer ids are matched against this
            // form.
            var responseId = FormattableString.Invariant($"{sourceRuntimeId}-{category}");
            var responseBlock = evaluatorContext.FindCategory(questionNumber, category);

            // With no category block for this code, the text must come from a button. With use
            // buttons, the code is looked up in the referenced category list. Otherwise the
            // question's button child whose runtime id equals responseId supplies it, and no match
            // gives string.Empty.
            if (responseBlock == null)
            {
                var questionBlockInLanguage = isArrayReference
                    ? sourceBlock
                    : GetQuestionBlockInLanguage(sourceBlock, variableValuesHelper.CurrentLanguage);

                return sourceBlock.Options.HasFlag(QuestionnaireItemOptions.UseButtonsUsed)
                    ? GetUseButtonAnswerAsText(_blockFinder.FindTypedChildBlock<UseButtonsBlock>(questionBlockInLanguage), category, evaluatorContext, variableValuesHelper.CurrentLanguage)
                    : GetButtonAnswerAsText(questionBlockInLanguage, responseId, context, executingBlockContainer);
            }

            // answers stays null when the history has no entry for the source runtime id, and
            // every later lookup on it then falls through.
            var answerHistory = context.GetExtension<IAnswerHistory>();
            var answers = answerHistory.GetAnswer(sourceRuntimeId)?.Answers;

            // Check for useButtonsUsed not null asnwer and take the text
            if (sourceBlock.Options.HasFlag(QuestionnaireItemOptions.UseButtonsUsed))
            {
                var useButtonsBlock = _blockFinder.FindTypedChildBlock<UseButtonsBlock>(responseBlock.Parent?.Element);
                // Any answer whose id ends in "-button" qualifies. The list text is used only when
                // it is non-empty; otherwise control falls through to the button and category
                // checks.
                var useButtonAnswer = answers?.FirstOrDefault(a => a.IsButtonAnswer());
                if (useButtonAnswer != null)
                {
                    var selectedCategroyText = GetUseButtonAnswerAsText(useButtonsBlock, category, evaluatorContext, variableValuesHelper.CurrentLanguage);
                    if (!string.IsNullOrEmpty(selectedCategroyText))
                    {
                        return selectedCategroyText;
                    }
                }
            }

            // If child block is not use button then check for button blocks
            var button = _blockFinder.FindTypedChildBlock<ButtonBlock>(responseBlock.Parent?.Element);
            // A button child of the response's parent is used only when a button answer exists and
            // the matching button text is non-empty. button.Parent is cast to IQuestionBlock, so
            // the button must sit directly under a question block.
            if (button != null)
            {
                var buttonAnswer = answers?.FirstOrDefault(a => a.IsButtonAnswer());
                if (buttonAnswer != null)
                {
                    var selectedCategroyText = GetButtonAnswerAsText((IQuestionBlock)button.Parent, responseId, context, executingBlockContainer);
                    if (!string.IsNullOrEmpty(selectedCategroyText))
                    {
                        return selectedCategroyText;
                    }
                }
            }

            // Check if the response block type is open code
            var baseResponseBlock = responseBlock.BaseResponseBlock;

            // Array references take the base response block's trimmed text and never look at open
            // answers.
            if (isArrayReference)
            {
                return baseResponseBlock.GetTrimmedText(_dynamicBlockFactory, evaluatorContext);
            }

            // A category without the OpenCode option gives a copy of its category text built by
            // the dynamic block factory.
            if (!baseResponseBlock.Options.HasFlag(QuestionnaireItemOptions.OpenCode))
            {
                return _dynamicBlockFactory.CreateCopyOfCategoryText(responseBlock, evaluatorContext);
            }

            // An open-code category returns what was typed, stored under the response id plus
            // "-open" (for example "Q1-3-open") and matched case-insensitively. The result is null
            // when no such answer is recorded.
            var openAnswerId = FormattableString.Invariant($"{responseId}-open");

            return answers?.FirstOrDefault(answers => answers.AnswerId.Equals(openAnswerId, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        private IQuestionBlock GetQuestionBlockInLanguage(
            IQuestionBlock sourceBlock,
            string language)
        {
            return _blockFinder.FindQuestion(sourceBlock, sourceBlock.QuestionNumber, language) ?? sourceBlock;
        }

        /// <summary>
        /// The list name comes from the block's list reference argument. The category list in the
        /// given language is preferred, with the list without a language as the fallback.
        /// </summary>
        private string GetUseButtonAnswerAsText(
            IUseButtonsBlock useButtonBlock,
            int answer,
            IEvaluatorContext evaluatorContext,
            string language)
        {
            var useButtonListName = _argumentHelper.GetTextArgumentValue(evaluatorContext, useButtonBlock.ListReferenceArgument);
            var categoryList = _blockFinder.FindCategoryList(useButtonBlock, useButtonListName, language)
                ?? _blockFinder.FindCategoryList(useButtonBlock, useButtonListName);

            // Walks the list's children in order until a child has no element, skipping anything
            // that is not a response block. CurrentResponseBlock is set on each response block
            // visited, including the match, before its display text is evaluated. It is not reset
            // afterwards, so the evaluator context is left on the last block checked. No matching
            // response code gives string.Empty.
            for (var categoryListItem = categoryList.FirstChild;
                categoryListItem?.Element != null;
                categoryListItem = categoryListItem.NextSibling)
            {
                if (!(categoryListItem.Element is IResponseBlock categoryListResponseBlock))
                {
                    continue;
                }

                evaluatorContext.CurrentResponseBlock = categoryListResponseBlock;
                if (categoryListResponseBlock.ResponseCode.Equals(answer))
                {
                    return _argumentHelper.GetTextArgumentValue(
                        evaluatorContext,
                        new TextBlockArgument {TextBlock = categoryListResponseBlock.DisplayText});
                }
            }

            return string.Empty;
        }

        private string GetButtonAnswerAsText(
            IQuestionBlock questionBlock,
            string responseId,
            IExecutionContext context,
            IExecutingBlockContainer executingBlockContainer)
        {
            var foundButtonBlock = GetButtonBlock(questionBlock, responseId, executingBlockContainer);

            var buttonText = GetTextOfButton(foundButtonBlock, context);

            return buttonText;
        }


        /// <summary>
        /// Only direct children are checked, and the first Button block whose runtime id equals
        /// responseId is returned; null means none matched.
        /// </summary>
        private static IButtonBlock GetButtonBlock(
            IBlock sourceBlock, 
            string responseId,
            IExecutingBlockContainer executingBlockContainer)
        {
            for (var childBlock = sourceBlock.FirstChildElement;
                childBlock != null;
                childBlock = childBlock.NextSiblingElement)

            {
                if (childBlock.BlockType != BlockType.Button) continue;
                var buttonBlock = (IButtonBlock) childBlock;
                var buttonRuntimeId = executingBlockContainer.GetRuntimeId(buttonBlock);
                if (buttonRuntimeId == responseId)
                {
                    return buttonBlock;
                }
            }

            return null;
        }


        /// <summary>
        /// A missing button gives string.Empty, which callers test with string.IsNullOrEmpty before
        /// falling back.
        /// </summary>
        private string GetTextOfButton(IButtonBlock buttonBlock, IExecutionContext context)
        {
            if (buttonBlock == null) return string.Empty;

            var buttonTextArgument = buttonBlock.Text;
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            return _argumentHelper.GetTextArgumentValue(evaluatorContext, buttonTextArgument);
        }
    }
}
