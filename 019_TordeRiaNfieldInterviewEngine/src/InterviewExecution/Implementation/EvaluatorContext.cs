/*
 * Gives the expression evaluator read access to interview state: variable values and definitions,
 * answers to questions, a question's categories and the current repeat. It is attached to an
 * ExecutionContext as an extension and fetches the other extensions it needs from that context
 * lazily, caching each one. Questions are found relative to the screen renderer's current block,
 * and answers are looked up by runtime ids from the executing block container. Detach clears every
 * cache, so a later Attach to another context fetches fresh extensions.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Globalization;
    using System.ServiceModel;

    using BlockRenderers;
    using DependencyInjection;
    using Expression;
    using QuickCode;

    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal class EvaluatorContext : IEvaluatorContext
    {
        /// <summary>
        /// Set by Attach and cleared by Detach. Every lazy property below dereferences it, so none
        /// may be read while detached.
        /// </summary>
        internal IExecutionContext ExecutionContext;
        private readonly IBlockRendererRegistry _blockRendererRegistry;
        private readonly IBlockFinder _blockFinder;
        private IVariableTable _variableTable;
        private IPosition _position;
        private IExecutingBlockContainer _executingBlockContainer;
        private IInterviewQuestionData _interviewQuestionData;
        private IVariableValuesHelper _variableValuesHelper;
        private IScreenRenderer _screenRenderer;

        public EvaluatorContext(
            IBlockRendererRegistry blockRendererRegistry,
            IBlockFinder blockFinder)
        {
            Ensure.ArgumentNotNull(blockRendererRegistry, "blockRendererRegistry");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");

            _blockRendererRegistry = blockRendererRegistry;
            _blockFinder = blockFinder;
        }

        /// <summary>
        /// Gets the variable table.
        /// </summary>
        /// <value>The variable table.</value>
        private IVariableTable VariableTable
        {
            // Fetched on first use and reused until Detach; the other cached extensions follow the
            // same pattern.
            get { return _variableTable ?? (_variableTable = ExecutionContext.GetExtension<IVariableTable>()); }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        private IPosition Position
        {
            get { return _position ?? (_position = ExecutionContext.GetExtension<IPosition>()); }
        }

        /// <summary>
        /// Gets the executing block container.
        /// </summary>
        /// <value>The executing block container.</value>
        private IExecutingBlockContainer ExecutingBlockContainer
        {
            get { return _executingBlockContainer ?? (_executingBlockContainer = ExecutionContext.GetExtension<IExecutingBlockContainer>()); }
        }

        /// <summary>
        /// Gets the interview question data.
        /// </summary>
        /// <value>The interview question data.</value>
        private IInterviewQuestionData InterviewQuestionData
        {
            get { return _interviewQuestionData ?? (_interviewQuestionData = ExecutionContext.GetExtension<IInterviewQuestionData>()); }
        }

        /// <summary>
        /// Gets the variable values helper.
        /// </summary>
        /// <value>The variable values helper.</value>
        private IVariableValuesHelper VariableValuesHelper
        {
            get { return _variableValuesHelper ?? (_variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>()); }
        }

        private IScreenRenderer ScreenRenderer
        {
            get { return _screenRenderer ?? (_screenRenderer = ExecutionContext.GetExtension<IScreenRenderer>()); }
        }

        /// <summary>
        /// Gets the value of the variable with the specified index.
        /// </summary>
        /// <param name="variableIndex">Index of the variable.</param>
        /// <param name="arrayIndex">Index in the array.</param>
        /// <returns>Value of the variable with the specified index in the specified array index.</returns>
        public object GetVariableValue(int variableIndex, int arrayIndex = 0)
        {
            // Returns null instead of throwing when the table has no variable at that index and
            // array slot.
            IVariable var = VariableTable.GetVariable(variableIndex, arrayIndex);
            if (var == null)
            {
                return null;
            }
            return var.Value;
        }

        /// <summary>
        /// Gets the value of the variable with the specified name.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="arrayIndex">Index in the array.</param>
        /// <returns>Value of the variable with the specified name in the specified array index.</returns>
        public object GetVariableValue(string variableName, int arrayIndex = 0)
        {
            IVariable var = VariableTable.GetVariable(variableName, arrayIndex);
            if (var == null)
            {
                return null;
            }
            return var.Value;
        }

        public string GetAnswer(int questionNumber, IExpressionEvaluatorResult rightHandSide)
        {
            // Finds the question relative to the current block with no language given.
            IQuestionBlock question = _blockFinder.FindQuestion(ScreenRenderer.CurrentBlock, questionNumber, null, true);
            string runtimeId = ExecutingBlockContainer.GetRuntimeId(question);
            var formIndexContext = rightHandSide as FormIndexExpressionEvaluatorResult;
            string questionId;
            IExpressionEvaluatorResult next;
            if(formIndexContext == null)
            {
                questionId = runtimeId;
                next = rightHandSide;
            }
            else
            {
                // A form index turns the id into the runtime id, "f" and the index, so runtime id
                // "Q5" with index 2 gives "Q5f2". The rest of the chain after the form index then
                // serves as the code query.
                questionId = string.Format(CultureInfo.InvariantCulture, "{0}f{1}", runtimeId, formIndexContext.ToDouble());
                next = formIndexContext.Next;
            }
            
            IQuestionData questionData = InterviewQuestionData.Find(questionId);
            // With no stored data, a code query answers "0" (not chosen) and a plain query answers
            // an empty string.
            if (questionData == null)
            {
                // Return empty or null if no answer was given
                return next != null ? "0" : "";
            }

            // With a code query the result is "1" when the stored data holds any queried code and
            // "0" otherwise. Without one the open text is returned.
            if (next != null)
            {
                // Only do this if the context query doesn't already indicate what code to look for
                if (!questionData.HasAnyCode(next.Values))
                {
                    return "0";
                }
                return "1";
            }
            // Right hand side is not specified. Return the open response
            return questionData.TextValue;
        }

        public IResponseBlock FindCategory(int questionNumber, int categoryReference)
        {
            string currentLanguage = VariableValuesHelper.CurrentLanguage;
            // Looks for the question in the current language first. If that finds nothing and a
            // language is set, it tries again with no language.
            IQuestionBlock question = _blockFinder.FindQuestion(ScreenRenderer.CurrentBlock, questionNumber, currentLanguage, false);
            if ((question == null) && (!string.IsNullOrEmpty(currentLanguage)))
            	question = _blockFinder.FindQuestion(ScreenRenderer.CurrentBlock, questionNumber, null, false);
            if (question == null)
            {
                return null;
            }
            // Categories are matched by display code text, so the reference number is formatted
            // invariantly; 7 becomes "7".
            string id = string.Format(CultureInfo.InvariantCulture, "{0}", categoryReference);
            return FindCategoryInChildren(question.FirstChild, id);
        }

        public IVariableDefinition GetVariableDefinition(int variableIndex)
        {
            // Reads the definition from the questionnaire's own table, not from the runtime
            // variable table used by GetVariableValue.
            return ExecutionContext.Survey.Questionnaire.VariableTable[variableIndex];
        }

        public IExecutingBlock CurrentRepeat
        {
            get
            {
                return Position.CurrentRepeat;
            }
        }

        private IResponseBlock FindCategoryInListBlock(
            ICategoryListReferenceBlock listBlockReference,
            string id)
        {
            // The renderer registered for list references is cast to IListReferenceActivator, so
            // it must implement that interface.
            var listReferenceActivator =
                (IListReferenceActivator)_blockRendererRegistry.GetRendererForBlockType(BlockType.CategoryListBlockReference);
            IListBlock listBlock = listReferenceActivator.FindAndActivate(listBlockReference, ExecutionContext);
            if (listBlock == null)
            {
                return null;
            }

            // The list is active only while its children are searched and is deactivated before
            // returning. A list that cannot be found yields null, so the caller moves on to the
            // next sibling.
            IResponseBlock categoryInChildren = FindCategoryInChildren(listBlock.FirstChild, id);
            listReferenceActivator.Deactivate(listBlock, ExecutionContext);

            return categoryInChildren;
        }

        private IResponseBlock FindCategoryInChildren(
            StructuredDocuments.IDocumentElement<IBlock> start,
            string id)
        {
            // Walks one sibling chain in order and returns the first match, so an earlier category
            // wins over a later one with the same display code. List references are searched in
            // depth where they occur.
            for (StructuredDocuments.IDocumentElement<IBlock> elem = start; elem != null; elem = elem.NextSibling)
            {
                IBlock blockType = elem.Element;

                switch (blockType.BlockType)
                {
                    case BlockType.Category:
                        var category = (IResponseBlock)blockType;
                        // Trim and ordinal comparison make " 7 " match "7", but "07" does not
                        // match.
                        if (category.DisplayCode.Trim().Equals(id, StringComparison.Ordinal))
                        {
                            return category;
                        }
                        break;

                    case BlockType.CategoryListBlockReference:
                    case BlockType.EducationLevelBlockReference:
                        // Education level references go through the same list path as category
                        // list references.
                        IResponseBlock result = FindCategoryInListBlock(blockType as ICategoryListReferenceBlock, id);
                        if (result != null)
                        {
                            return result;
                        }
                        break;
                }
            }
            return null;
        }

        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            ExecutionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            // Reset member variables
            _executingBlockContainer = null;
            _interviewQuestionData = null;
            _position = null;
            _variableTable = null;
            _variableValuesHelper = null;
            _screenRenderer = null;

            ExecutionContext = null;
        }
    }
}
