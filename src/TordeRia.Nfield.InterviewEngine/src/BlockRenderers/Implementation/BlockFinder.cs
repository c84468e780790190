/*
 * Locates blocks in a block tree by walking Parent and NextSibling links. Most lookups first find
 * the enclosing New block through FindNewBlock and then delegate to that block's own Find methods.
 * Question lookups can be limited to the caller's current scope, and a language-specific question
 * can fall back to the base question found with no language. A form item inside a language block
 * is mapped back to the matching item in the base question, first by category number and then by
 * index in the form. The class holds no fields and is bound as a singleton.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [Binding(typeof(IBlockFinder), Behavior = BindingBehavior.Singleton)]
    internal class BlockFinder : IBlockFinder
    {
        #region Methods

        /// <summary>
        /// Climbs to an enclosing New block first. If there is none, it scans forward through
        /// current's following siblings for the first New block. It returns null when current is
        /// null, when neither search finds a New block, or when the block found is not an
        /// INewBlock.
        /// </summary>
        internal INewBlock FindNewBlock(IBlock current)
        {
            IBlock result = this.GetBaseLevel(current, BlockType.New);
            if (result == null && current != null)
            {
                var t = current.NextSibling;
                if (t != null)
                {
                    result = t.Element;
                }
                while (result != null && result.BlockType != BlockType.New)
                {
                    result = result.NextSibling?.Element;
                }
            }

            return result as INewBlock;
        }

        /// <summary>
        /// The question number is truncated to an int before lookup, so 12.7 looks up question 12.
        /// With inCurrentContext, a question whose base level is not the New block itself is kept
        /// only if current lies inside that base level, or if the upward walk meets a language
        /// question with the same number. Otherwise the result is null.
        /// </summary>
        public IQuestionBlock FindQuestion(IBlock current, double questionNumber, string language, bool inCurrentContext)
        {
            IQuestionBlock result = null;
            
            var newBlock = this.FindNewBlock(current);
            if (newBlock != null)
            {
                result = newBlock.FindQuestion((int)questionNumber, language);
                if (result != null & inCurrentContext)
                {
                    var questionBaseLevel = this.GetBaseLevel(result, BlockType.None);
                    if (questionBaseLevel != newBlock)
                    {
                        // The walk starts at current and climbs through parents until it reaches
                        // the question's base level. Running out of parents means current is
                        // outside that scope.
                        var parent = current;
                        while (parent != null && parent.Element != null &&
                            parent.Element != questionBaseLevel)
                        {
                            var langQuestion = parent as IQuestionBlock;
                            // A language question with the same number on the path also counts as
                            // being in context, so the walk stops there and the result is kept.
                            if (langQuestion != null && langQuestion.QuestionType == QuickCodeQuestionType.Language &&
                                langQuestion.QuestionNumber == (int)questionNumber)
                            {
                                break;
                            }
                            parent = parent.Parent as IBlock;
                        }
                        if (parent == null || parent.Element == null)
                        {
                            result = null;
                        }
                    }
                }
            }

            // The method throws only when no language was given. A caller that passes a language
            // gets null back instead, which FindQuestionOrBaseQuestion relies on to retry.
            if (result == null && string.IsNullOrEmpty(language))
            {
                throw new InvalidOperationException(string.Format("Question not found: Q{0}", questionNumber));
            }
            return result;
        }

        /// <summary>
        /// The language version is tried first. If it is missing or IsWhiteSpace, the lookup is
        /// repeated with no language, which returns the base question or throws. With a null or
        /// empty language there is no retry, so a whitespace result is returned as is.
        /// </summary>
        public IQuestionBlock FindQuestionOrBaseQuestion(IBlock current, double questionNumber, string language, bool inCurrentContext)
        {
            IQuestionBlock result = this.FindQuestion(current, questionNumber, language, inCurrentContext);
            if (result == null || result.IsWhiteSpace)
            {
                if (! string.IsNullOrEmpty(language))
                {
                    result = this.FindQuestion(current, questionNumber, null, inCurrentContext);
                }
            }
            return result;
        }

        /// <summary>
        /// The search starts at current itself, so current is returned if it already matches. None
        /// means stop at the nearest Repeat, New or Subroutine block. Any other type stops at the
        /// nearest block of exactly that type. The result is null when no such block exists on the
        /// way to the root.
        /// </summary>
        public IBlock GetBaseLevel(IBlock current, BlockType blockType)
        {
            // Base level exists on New, Repeat and Subroutine levels.
            var result = current;
            if (blockType == BlockType.None)
            {
                while (result != null
                    && result.BlockType != BlockType.Repeat
                    && result.BlockType != BlockType.New
                    && result.BlockType != BlockType.Subroutine)
                {
                    result = result.Parent?.Element;
                }
            }
            else
            {
                while (result != null
                    && result.BlockType != blockType)
                {
                    result = result.Parent?.Element;
                }
            }

            return result;
        }

        #region Subroutines

        /// <summary>
        /// Unlike the list lookup, this throws when there is no New block or no subroutine with
        /// that name.
        /// </summary>
        public ISubroutineBlock FindSubroutine(IBlock current, string name)
        {
            ISubroutineBlock result = null;
            var newBlock = this.FindNewBlock(current);
            if (newBlock != null)
            {
                result = newBlock.FindSubroutine(name);
            }

            if (result == null)
            {
                throw new InvalidOperationException("Subroutine not found: " + name);
            }

            return result;
        }           
        #endregion

        #region Lists

        /// <summary>
        /// Returns null rather than throwing when there is no New block or the list is not found.
        /// </summary>
        public IListBlock FindCategoryList(IBlock current, string listReference, string language)
        {
            IListBlock result = null;

            var newBlock = this.FindNewBlock(current);
            if (newBlock != null)
            {
                result = newBlock.FindCategoryList(listReference, language);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// The predicate decrements the captured counter on each call and matches when it reaches
        /// zero, so the index is 1-based. For example, 2 matches on the second call. An index of 0
        /// or below never reaches zero, so the first form item is used, and a question without form
        /// items returns itself. A missing question throws, because the lookup passes no language.
        /// </summary>
        public IInputItem FindQuestionFormItem(IBlock current, int questionNumber, int formItemIndex)
        {
            var questionBlock = this.FindQuestion(current, questionNumber, null, true);
            var formItemBlock = questionBlock.FindElement<IFormItemBlock>((e) => --formItemIndex == 0) ??
                questionBlock.FindElement<IFormItemBlock>((e) => true) ??
                (IInputItem)questionBlock;
            return formItemBlock;
        }

        /// <summary>
        /// Only direct children are checked, in sibling order, and the first one of type T wins.
        /// The result is default when current is null or no child matches.
        /// </summary>
        public T FindTypedChildBlock<T>(IBlock current) where T : IBlock
        {
            for (var t = current?.FirstChild; t != null; t = t.NextSibling)
            {
                var block = t.Element;
                if (block is T)
                {
                    return (T)block;
                }
            }

            return default(T);
        }

        internal static IResponseBlock FindResponseBlock(IBlock parent, int responseCode)
        {
            return parent.FindElement<IResponseBlock>((e) => e.ResponseCode == responseCode);
        }

        /// <summary>
        /// A form item inside a language block is resolved to the base question by number, with no
        /// language and without the context check. The matching item is then located there.
        /// </summary>
        public IFormItemBlock FindBaseFormItemBlock(IFormItemBlock formItemBlock)
        {
            Ensure.ArgumentNotNull(formItemBlock, nameof(formItemBlock));

            var parentDefinition = formItemBlock.FindTypedParent<ILanguageBlock>();
            if (parentDefinition == null)
            {
                // No LanguageBlock, must already be BaseFormItemBlock
                return formItemBlock;
            }

            // Find sibling in BaseQuestionBlock
            var questionBlock = formItemBlock.FindTypedParent<IQuestionBlock>();
            
            // Always find question, even if it is the language question that wraps the BaseQuestionBlock
            questionBlock = this.FindQuestion(formItemBlock, questionBlock.QuestionNumber, null, false);
            // Now find the formItem, everything within the BaseQuestion is guaranteed to have the sequenceIndex
            return FindSameFormItem(questionBlock, formItemBlock);
        }

        /// <summary>
        /// Climbs to the nearest question. If there is none and the block sits under a list block,
        /// the executing category list reference is looked up by the list's execution id, and the
        /// search recurses from its active reference. A language question is swapped for its base
        /// question. A null block gives null.
        /// </summary>
        public IQuestionBlock FindParentQuestionBlock(IBlock block, IExecutionContext context)
        {
            if (block == null)
            {
                return null;
            }
            var result = block.FindTypedParent<IQuestionBlock>();

            if (result == null)
            {
                // The block may be a child of a CategoryListReference, need to dynamically check against the executing categorylist
                var parentListBlock = block.FindTypedParent<IListBlock>();
                if (parentListBlock != null)
                {
                    var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
                    // The cast requires the executing block for that id to be a category list
                    // reference; any other type throws InvalidCastException.
                    var executingListReference = (IExecutingCategoryListReference)executingBlockContainer.GetExecutingBlock(parentListBlock.ExecutionId);
                    result = this.FindParentQuestionBlock(executingListReference.ActiveCategoryListReference, context);
                }
            }

            // If the found question is a LanguageQuestionBlock, find the BasequestionBlock
            if (result != null && result.QuestionType == QuickCodeQuestionType.Language)
            {
                result = this.FindQuestion(block, result.QuestionNumber, null, true);
            }

            return result;
        }

        /// <summary>
        /// Returns null when no New block is found.
        /// </summary>
        public IInitBlock FindInitBlock(IBlock current)
        {
            IInitBlock result = null;

            var newBlock = this.FindNewBlock(current);
            if (newBlock != null)
            {
                result = newBlock.InitBlock;
            }
            return result;
        }

        public IEndpageBlock FindEndpageBlock(IBlock current, int endReason, string language)
        {
            return this.FindNewBlock(current).FindEndpageBlock(endReason, language);
        }

        static IFormItemBlock FindFormItemByIntegerId(IBlock root, int search, Func<IFormItemBlock, int> getInteger)
        {
            return root.FindElement<IFormItemBlock>(e => getInteger(e) == search);
        }

        /// <summary>
        /// A category number of -1 is never matched here. The caller then falls back to matching by
        /// index in the form.
        /// </summary>
        static IFormItemBlock FindSameFormItemBySequence(IBlock root, int search)
        {
            if (search == -1)
            {
                return null;
            }
            return FindFormItemByIntegerId(root, search, block => block.ItemDefinition.CategoryNumber);
        }

        static IFormItemBlock FindSameFormItemByIndex(IBlock root, int search)
        {
            return FindFormItemByIntegerId(root, search, block => block.IndexInForm);
        }

        /// <summary>
        /// For example, an item with category number 3 matches the base item with category number
        /// 3. When its category number is -1 or has no match, the base item with the same
        /// IndexInForm is used.
        /// </summary>
        private static IFormItemBlock FindSameFormItem(IBlock root, IFormItemBlock search)
        {
            var sameFormItem = FindSameFormItemBySequence(root, search.ItemDefinition.CategoryNumber); 
            return sameFormItem ?? FindSameFormItemByIndex(root, search.IndexInForm);
        }

        /// <summary>
        /// Only direct children of the New block are checked, and the first Template child is
        /// returned.
        /// </summary>
        public ITemplateBlock FindDefaultTemplateBlock(IBlock current)
        {
            var newBlock = this.FindNewBlock(current);
            if (newBlock != null)
            {
                var child = newBlock.FirstChild;
                while (child != null)
                {
                    if (child.Element.BlockType == BlockType.Template)
                    {
                        return (ITemplateBlock)child.Element;
                    }
                    child = child.NextSibling;
                }

            }
            return null;
        }
        #endregion
    }
}
