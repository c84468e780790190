/*
 * Finds blocks in the structured document tree relative to a current block. GetBaseLevel climbs
 * parents to the nearest block of a given type, or to the nearest Subroutine, NewBlock or File
 * boundary for FirstLevel. FindNewBlock uses it to find the governing NewBlock: the enclosing one,
 * or else the next NewBlock among the following siblings. Question, subroutine and category list
 * lookups are then handed to that NewBlock. FindQuestionFormItem builds on FindQuestion, and
 * FindResponseBlock searches a subtree depth-first. The class holds no state, so its single bound
 * instance can serve every caller.
 */
using System;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [Binding(typeof(IBlockFinder), Behavior = BindingBehavior.Singleton)]
    internal class BlockFinder : IBlockFinder
    {
        /// <summary>
        /// Looks upward first. If there is no enclosing NewBlock, it scans forward through
        /// current's later siblings only, not their children. It returns null when current is null
        /// or nothing matches.
        /// </summary>
        internal INewBlock FindNewBlock(IBlock current)
        {
            IBlock newBlock = GetBaseLevel(current, BlockType.NewBlock);
            if (newBlock == null && current != null)
            {
                // Current itself is not checked again here, because GetBaseLevel already tested it
                // before climbing.
                newBlock = current.NextSibling != null ? current.NextSibling.Element : null;
                while (newBlock != null && newBlock.BlockType != BlockType.NewBlock)
                {
                    newBlock = newBlock.NextSibling != null ? newBlock.NextSibling.Element : null;
                }
            }

            return newBlock as INewBlock;
        }

        /// <summary>
        /// The question number is truncated to an int, so 12.7 looks up Q12. With inCurrentContext,
        /// a found question is kept only if current can reach it from its own position.
        /// </summary>
        public IQuestionBlock FindQuestion(IBlock current, double questionNumber, string language, bool inCurrentContext)
        {
            IQuestionBlock questionBlock = null;
            INewBlock newBlock = FindNewBlock(current);
            if (newBlock != null)
            {
                questionBlock = newBlock.FindQuestion((int)questionNumber, language);
                if (questionBlock != null)
                {
                    if (inCurrentContext)
                    {
                        // If the question's first-level container is the NewBlock itself, the
                        // question is global and is accepted without the ancestor walk.
                        IBlock baseLevel = GetBaseLevel(questionBlock, BlockType.FirstLevel);
                        if (baseLevel != newBlock)
                        {
                            IDocumentElement<IBlock> ancestor;
                            // Climbs from current toward the question's container, which is a
                            // subroutine or a nested block. The loop stops either on reaching that
                            // container or on an enclosing Loop question with the same number. In
                            // both cases ancestor stays non-null, so the question is kept.
                            for (ancestor = current;
                                ancestor != null && ancestor.Element != null && ancestor.Element != baseLevel;
                                ancestor = ancestor.Parent)
                            {
                                var qb = ancestor as IQuestionBlock;
                                if (qb != null
                                    && qb.QuestionType == QuickCodeQuestionType.Loop
                                    && qb.QuestionNumber == (int)questionNumber)
                                {
                                    break;
                                }
                            }

                            // Running off the top of the tree means current lies outside the
                            // question's container, so the match is rejected.
                            if (ancestor == null || ancestor.Element == null)
                            {
                                questionBlock = null;
                            }
                        }
                    }
                }
            }

            // A missing question only throws when no language is given. For example, a missing Q5
            // with a null language throws "Question not found: Q5", while the same lookup with a
            // language returns null.
            if (questionBlock == null && string.IsNullOrEmpty(language))
            {
                throw new InvalidOperationException("Question not found: Q" + questionNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            return questionBlock;
        }

        /// <summary>
        /// Returns current itself when it already matches, and null when the root is passed without
        /// a match.
        /// </summary>
        public IBlock GetBaseLevel(IBlock current, BlockType blockType)
        {
            IBlock currentBlock = current;
            if (blockType == BlockType.FirstLevel)
            {
                while (currentBlock != null
                    && currentBlock.BlockType != BlockType.Subroutine
                    && currentBlock.BlockType != BlockType.NewBlock
                    && currentBlock.BlockType != BlockType.File)
                {
                    currentBlock = currentBlock.Parent == null ? null : currentBlock.Parent.Element;
                }
            }
            else
            {
                while (currentBlock != null && currentBlock.BlockType != blockType)
                {
                    currentBlock = currentBlock.Parent == null ? null : currentBlock.Parent.Element;
                }
            }

            return currentBlock;
        }

        /// <summary>
        /// Unlike the other lookups, this one never returns null. It throws when there is no
        /// NewBlock or no subroutine with that name.
        /// </summary>
        public ISubroutineBlock FindSubroutine(IBlock current, string name)
        {
            ISubroutineBlock subroutineBlock = null;
            INewBlock newBlock = FindNewBlock(current);
            if (newBlock != null)
            {
                subroutineBlock = newBlock.FindSubroutine(name);
            }

            if (subroutineBlock == null)
            {
                throw new InvalidOperationException("Subroutine not found: " + name);
            }

            return subroutineBlock;
        }

        /// <summary>
        /// Returns null when there is no NewBlock or the list is not found.
        /// </summary>
        public IListBlock FindCategoryList(IBlock current, string listReference, string language)
        {
            IListBlock listBlock = null;
            INewBlock newBlock = FindNewBlock(current);
            if (newBlock != null)
            {
                listBlock = newBlock.FindCategoryList(listReference, language);
            }

            return listBlock;
        }

        /// <summary>
        /// Passing a null language makes FindQuestion throw if the question is missing.
        /// </summary>
        public IInputItem FindQuestionFormItem(IBlock current, int questionNumber, int formItemIndex)
        {
            var questionBlock = FindQuestion(current, questionNumber, null, true);
            // Because && short-circuits, the counter only decrements for form items under this
            // question. The item on which the counter reaches zero is picked, so an index of 2
            // selects the second one visited. An index of 0 goes negative and never matches.
            var inputItem = current.Document.FindElement<IFormItemBlock>(
                (b => b.Parent == questionBlock && --formItemIndex == 0));
            if (inputItem == null)
            {
                // An index out of range falls back to the question's first form item.
                inputItem = current.Document.FindElement<IFormItemBlock>(b => b.Parent == questionBlock);
            }

            return inputItem;
        }

        /// <summary>
        /// Searches depth-first, checking each child and then its subtree before moving to the next
        /// sibling. It returns the first response whose DisplayCode equals code, or null if none
        /// does.
        /// </summary>
        public IResponseBlock FindResponseBlock(IBlock parent, string code)
        {
            IResponseBlock response = null;
            for (IDocumentElement<IBlock> child = parent.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.Element.BlockType == BlockType.Response)
                {
                    response = (IResponseBlock)child.Element;
                    if (response.DisplayCode == code)
                    {
                        break;
                    }
                }

                // A response that did not match is overwritten here by the result of searching its
                // own subtree. This is why a non-match never leaks out as the result.
                response = FindResponseBlock(child.Element, code);
                if (response != null)
                {
                    break;
                }
            }

            return response;
        }
    }
}
