/*
 * Renders a matrix block onto the current screen and reports whether anything in it was shown.
 * RenderAsync makes the matrix repeat current and records a position. It then builds heading
 * segments: the matrix text ("-h1"), each child question's text ("-h2") and each question's answer
 * codes ("-h3"). After that it walks every repetition, adding a category text segment and
 * rendering the child questions. If no repetition showed a question, the segments, matrix flags
 * and position are rolled back; otherwise rendering directives and options are applied. All
 * methods share state through context extensions (screen builder, position, randomizer) that they
 * change in this order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.Helpers;
using System.Linq;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Matrix)]
    internal sealed class MatrixBlockRenderer : CompoundBlockRendererBase<IMatrixBlock>
    {
        /// <summary>
        /// Decides, per repetition, whether the matrix row is excluded by its control.
        /// </summary>
        private readonly IControlHandler _controlHandler;
        /// <summary>
        /// Finds the question, or its base question, in the current language for the heading and
        /// code segments.
        /// </summary>
        private readonly IBlockFinder _blockFinder;
        /// <summary>
        /// Decides whether each response code of a question is displayed.
        /// </summary>
        private readonly IResponseBlockControl _responseControl;

        /// <summary>
        /// Each dependency is checked with Ensure before being stored; the registry goes to the
        /// base class and is reached later through BlockRendererRegistry.
        /// </summary>
        public MatrixBlockRenderer(
            IBlockRendererRegistry blockRendererRegistry, 
            IControlHandler controlHandler, 
            IBlockFinder blockFinder, 
            IResponseBlockControl responseControl) : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(controlHandler, "controlHandler");
            Ensure.ArgumentNotNull(blockFinder, "blockFinder");
            Ensure.ArgumentNotNull(responseControl, "responseControl");

            _controlHandler = controlHandler;
            _blockFinder = blockFinder;
            _responseControl = responseControl;
        }

        /// <summary>
        /// Returns true only when at least one repetition passed the control check, had a matching
        /// category and rendered at least one child that reported success.
        /// </summary>
        protected override async Task<bool> RenderAsync(IMatrixBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            bool renderMatrix = false;

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            // Recorded so that every segment this matrix adds can be removed again if nothing ends
            // up rendered.
            int previousSegmentCount = screenBuilder.AllSegmentBuilders.Count();
            var position = context.GetExtension<IPosition>();
            var containerExtension = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = containerExtension.GetExecutingBlock(block.ExecutionId);
            // The executing block for a matrix must also be an IExecutingRepeat; otherwise this
            // cast throws.
            IExecutingRepeat executingRepeat = (IExecutingRepeat)executingBlock;

            executingRepeat.ActivateRepeat(position.CurrentRepeat);
            position.CurrentRepeat = executingBlock;
            // Undone by position.Undo when the matrix renders nothing, so the position stays
            // balanced in both outcomes.
            await position.SetCurrentAsync(new PositionItem { Block = block, ScreenId = screenBuilder.ScreenId }, cancellationToken);
            // The order of the block.Count repetitions is fixed before the loop, using the
            // context's randomizer.
            executingRepeat.SetOrder(block.Count, block, context.GetExtension<IRandomizer>());

            IControlBlockHolder controlHolder = block as IControlBlockHolder;
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            await evaluatorContext.AddVisibleQuestionsAsync(block, cancellationToken);

            screenBuilder.ContainsMatrix = true;
            screenBuilder.MatrixExtensions.ContainsMatrix = true;

            // The returned block is the first Question or Filter child, so DisplayQuestionsAsync
            // later skips the intro children already rendered here.
            var startBlock = await GetMatrixQuestionTextAsync(block, context, cancellationToken);
            await GetMatrixHeaderTextsAsync(block, context, cancellationToken);
            await GetMatrixCodesTextsAsync(block, context, cancellationToken);

            // CurrentOrder is incremented before use, so the last pass runs with CurrentOrder
            // equal to block.Count.
            while (executingBlock.CurrentOrder < block.Count)
            {
                executingBlock.CurrentOrder++;

                // Short-circuit order matters: an excluded repetition creates no segment, and a
                // repetition without a category renders no questions. Once any repetition
                // succeeds, renderMatrix stays true.
                if (_controlHandler.ExcludeThisItem(context, controlHolder, null, executingBlock.CurrentRepetition) != ControlItemType.Exclude
                    && await CreateTextSegmentAsync(block, context, cancellationToken)
                    && await DisplayQuestionsAsync(block, context, startBlock, cancellationToken))
                {
                    renderMatrix = true;
                }
            }

            // Runs in both outcomes, so the outer repeat is current again before rollback or
            // option rendering.
            position.CurrentRepeat = executingBlock.Deactivate();

            if (!renderMatrix)
            {
                screenBuilder.ContainsMatrix = false;
                screenBuilder.MatrixExtensions.ContainsMatrix = false;

                // Trims segments from the end until the recorded count is reached. For example, 4
                // before and 9 now means five removals, dropping the heading segments and any
                // per-repetition segments.
                while (screenBuilder.AllSegmentBuilders.Count() > previousSegmentCount)
                {
                    screenBuilder.RemoveCurrentSegment();
                }

                position.Undo();
            }
            else
            {
                // Directives and options are only rendered for a matrix that was actually shown,
                // and the screen count grows by one per shown matrix.
                await RenderUiRenderAndOptionsAsync(block, context, cancellationToken);
                position.CurrentScreenCount++;
            }

            // DisplayQuestionsAsync and GetMatrixCodesTextsAsync set the matrix index per
            // question; it is reset to -1 after either outcome.
            var randomizer = context.GetExtension<IRandomizer>();
            randomizer.SetCurrentMatrixIndex(-1);

            return renderMatrix;
        }

        /// <summary>
        /// Clears the local directive first. Then the block's rendering-directive and UI-options
        /// constraints, when present, are rendered through their own renderers. The matrix
        /// directive is read only after both have run and is stored on MatrixExtensions.
        /// </summary>
        private async Task RenderUiRenderAndOptionsAsync(IInputItemConstraintContainer container, IExecutionContext context, CancellationToken cancellationToken)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var directiveRegistry = context.GetExtension<IRenderingDirectivesRegistry>();
            // Reset control directive
            directiveRegistry.SetLocalDirective(null);

            var directive = container.GetConstraint<IRenderingDirectiveBlock>(InputItemConstraintType.RenderingDirective);

            if (directive != null)
            {
                await RenderBlockAsync(context, directive, cancellationToken);
            }

            var option = container.GetConstraint<IUserInterfaceOptionsBlock>(InputItemConstraintType.RenderingOptions);

            if (option != null)
            {
                await RenderBlockAsync(context, option, cancellationToken);
            }

            string renderAsString = directiveRegistry.GetDirectiveForQuestionType( QuickCodeQuestionType.Matrix);

            screenBuilder.MatrixExtensions.Directive = renderAsString;
        }

        /// <summary>
        /// Looks up the renderer by block type and delegates to it; the renderer's bool result is
        /// not surfaced to callers.
        /// </summary>
        private Task RenderBlockAsync(IExecutionContext context, IBlock block, CancellationToken cancellationToken)
        {
            var blockRenderer = this.BlockRendererRegistry.GetRendererForBlockType(block.BlockType);

            return blockRenderer.RenderAsync(block, context, cancellationToken);
        }

        /// <summary>
        /// Walks the matrix children from startBlock, never stopping early, and renders every child
        /// whatever its type. The result is true if any child renderer returned true.
        /// </summary>
        private async Task<bool> DisplayQuestionsAsync(
            IMatrixBlock matrixBlock,
            IExecutionContext context,
            IDocumentElement<IBlock> startBlock,
            CancellationToken cancellationToken)
        {
            bool questionDisplayed = false;
            var randomizer = context.GetExtension<IRandomizer>();
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();

            await executeOnChildren.ExecuteAsync(matrixBlock, async block =>
            {
                IBlockRenderer blockRenderer = this.BlockRendererRegistry.GetRendererForBlockType(block.Element.BlockType);

                if (block.Element.BlockType == BlockType.Question)
                {
                    var questionBlock = (IQuestionBlock)block.Element;
                    // The randomizer is told which question is being rendered before its renderer
                    // runs.
                    randomizer.SetCurrentMatrixIndex(questionBlock.QuestionNumber);
                }

                bool shouldContinue = await blockRenderer.RenderAsync(block.Element, context, cancellationToken);

                if (shouldContinue)
                {
                    questionDisplayed = true;
                }

                return ChildExecuteResult.Continue;
            }, startBlock, cancellationToken);

            return questionDisplayed;
        }

        /// <summary>
        /// The segment id is the block's runtime id plus the optional suffix; a null or empty
        /// suffix gives the plain runtime id. For example, runtime id R with "-h1" yields "R-h1".
        /// </summary>
        private static void CreateSegmentForBlock(IBlock block, IExecutionContext context, string segmentIdExtension = null)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var containerExtension = context.GetExtension<IExecutingBlockContainer>();
            string runtimeId = containerExtension.GetRuntimeId(block);

            if (string.IsNullOrEmpty(segmentIdExtension))
            {
                screenBuilder.AddSegmentBuilder(runtimeId);
                return;
            }

            screenBuilder.AddSegmentBuilder(runtimeId + segmentIdExtension);
        }

        /// <summary>
        /// The category is looked up by the control's question number, or -1 when there is no
        /// control, for the current repetition. With no category it returns false before adding any
        /// segment; otherwise it adds a segment with a text group holding the category's display
        /// text.
        /// </summary>
        private async Task<bool> CreateTextSegmentAsync(IMatrixBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            var control = (block as IControlBlockHolder).Control;
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            int questionNumber = control != null ? control.VariableOrQuestion.GetQuestionNumber() : -1;
            var responseBlock = evaluatorContext.FindCategory(questionNumber, evaluatorContext.CurrentRepeat.CurrentRepetition);

            if (responseBlock == null)
            {
                return false;
            }

            CreateSegmentForBlock(block, context);

            var screenBuilder = context.GetExtension<IScreenBuilder>();
            screenBuilder.CurrentSegmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "text");

            if (responseBlock.DisplayText != null)
            {
                await RenderBlockAsync(context, responseBlock.DisplayText, cancellationToken);
            }

            return true;
        }

        /// <summary>
        /// Returns null when no current language is set or the matrix has no id. Otherwise it
        /// searches the enclosing INewBlock for a matrix with the same id in that language.
        /// </summary>
        private static IMatrixBlock GetMatrixTranslation(IMatrixBlock matrix, IExecutionContext context)
        {
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

            var currentLanguage = variableValuesHelper.CurrentLanguage;
            string id;
            
            if (!string.IsNullOrEmpty(currentLanguage) && matrix.TryGetId(out id))
            {
                return FindMatrixTranslation(matrix, id, currentLanguage);
            }

            return null;
        }

        private static IMatrixBlock FindMatrixTranslation(IMatrixBlock matrix, string id, string language)
        {
            var newBlock = matrix.FindTypedParent<INewBlock>();
            return newBlock.FindMatrixBlock(id, language);
        }

        /// <summary>
        /// Builds the "-h1" segment from the matrix's intro children, stopping at the first
        /// Question or Filter child. When a translation exists, text-like blocks are skipped in the
        /// main matrix and all children of the translated matrix are rendered instead. Buttons come
        /// last.
        /// </summary>
        private async Task<IDocumentElement<IBlock>> GetMatrixQuestionTextAsync(IMatrixBlock matrixBlock, IExecutionContext context, CancellationToken cancellationToken)
        {
            CreateSegmentForBlock(matrixBlock, context, "-h1");
            var builder = context.GetExtension<IScreenBuilder>();
            builder.CurrentSegmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "text");
            // Kept as the result when no Question or Filter child is found.
            IDocumentElement<IBlock> firstQuestionBlock = matrixBlock.FirstChild;
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();

            var translatedMatrixBlock = GetMatrixTranslation(matrixBlock, context);

            await executeOnChildren.ExecuteAsync(matrixBlock, async block =>
            {
                if (block.Element.BlockType == BlockType.Question || block.Element.BlockType == BlockType.Filter)
                {
                    firstQuestionBlock = block;
                    return ChildExecuteResult.Stop;
                }

                // Without a translation every intro child is rendered; with one, only block types
                // the translation does not supply come from the main language.
                if (translatedMatrixBlock == null || IsBlockToRenderFromMainLanguageWhenTranslated(block.Element.BlockType))
                {
                    await RenderBlockAsync(context, block.Element, cancellationToken);
                }

                return ChildExecuteResult.Continue;
            }, null, cancellationToken);

            if (translatedMatrixBlock != null)
            {
                // Every child of the translated matrix is rendered, with no stop at questions.
                await executeOnChildren.ExecuteAsync(translatedMatrixBlock, async block =>
                {
                    await RenderBlockAsync(context, block.Element, cancellationToken);
                    return ChildExecuteResult.Continue;
                }, null, cancellationToken);
            }

            builder.CurrentSegmentBuilder.AddButtons(context.GetAvailableButtons(builder.CurrentSegmentBuilder.IsFirstInBlock));
            return firstQuestionBlock;
        }

        /// <summary>
        /// The four listed types come from the translation, so they are not rendered from the main
        /// matrix when one exists.
        /// </summary>
        private static bool IsBlockToRenderFromMainLanguageWhenTranslated(BlockType blockType)
        {
            switch (blockType)
            {
                case BlockType.TextStyleReference:
                case BlockType.SimpleText:
                case BlockType.Buffer:
                case BlockType.Picture:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Adds a "-h2" segment holding a question's text, but only for questions visible in the
        /// block. The question is resolved in the current language, and its Text, SimpleText and
        /// Buffer children are rendered until the first Response or UseCategoryListReference. A
        /// CategoryListReference is passed with ContinueOnSameLevel instead of being rendered.
        /// </summary>
        private async Task AddQuestionTextAsync(
            IQuestionBlock questionBlock,
            IExecutionContext context,
            CancellationToken cancellationToken)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            if (!evaluatorContext.QuestionIsVisibleInBlock(questionBlock))
            {
                return;
            }

            CreateSegmentForBlock(questionBlock, context, "-h2");

            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            screenBuilder.CurrentSegmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "text");

            var question = _blockFinder.FindQuestionOrBaseQuestion(questionBlock, questionBlock.QuestionNumber, variableValuesHelper.CurrentLanguage, false);
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();

            await executeOnChildren.ExecuteAsync(question, async block =>
            {
                if (block.Element.BlockType == BlockType.CategoryListReference)
                {
                    return ChildExecuteResult.ContinueOnSameLevel;
                }

                if (block.Element.BlockType == BlockType.Response || block.Element.BlockType == BlockType.UseCategoryListReference)
                {
                    return ChildExecuteResult.Stop;
                }

                if (block.Element.BlockType == BlockType.Text || block.Element.BlockType == BlockType.SimpleText || block.Element.BlockType == BlockType.Buffer)
                {
                    await RenderBlockAsync(context, block.Element, cancellationToken);
                    return ChildExecuteResult.Continue;
                }

                return ChildExecuteResult.Continue;
            }, null, cancellationToken);
        }

        /// <summary>
        /// Adds question text segments for each Question child, in child order.
        /// </summary>
        private Task GetMatrixHeaderTextsAsync(IMatrixBlock matrixBlock, IExecutionContext context, CancellationToken cancellationToken)
        {
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();

            return executeOnChildren.ExecuteAsync(matrixBlock, async block =>
            {
                if (block.Element.BlockType == BlockType.Question)
                {
                    await AddQuestionTextAsync(block.Element as IQuestionBlock, context, cancellationToken);
                }

                return ChildExecuteResult.Continue;
            }, null, cancellationToken);
        }

        /// <summary>
        /// Reads options from the base response. StopRandom and StopSort also mark the end of the
        /// random or sort range on the current segment, even if the code is later excluded; when
        /// both apply, StopSort is returned because it is assigned last. A displayed code is
        /// appended to actualCodes and gets its own text group. A null base response yields None
        /// with nothing added.
        /// </summary>
        private async Task<QuestionnaireItemOptions> HandleResponseBlockAsync(IResponseBlock responseBlock, IExecutionContext context, IList<int> actualCodes, CancellationToken cancellationToken)
        {
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var category = responseBlock.BaseResponseBlock;
            var options = QuestionnaireItemOptions.None;

            if (category != null)
            {
                if (category.Options.HasFlags(QuestionnaireItemOptions.StopRandom, QuestionnaireItemOptions.NoControl))
                {
                    options = QuestionnaireItemOptions.StopRandom;
                    screenBuilder.CurrentSegmentBuilder.MarkRandomizeEnd();
                }

                if (category.Options.HasFlags(QuestionnaireItemOptions.StopSort, QuestionnaireItemOptions.NoControl))
                {
                    options = QuestionnaireItemOptions.StopSort;
                    screenBuilder.CurrentSegmentBuilder.MarkSortEnd();
                }

                if (_responseControl.ShouldDisplay(responseBlock, context) != ControlItemType.Exclude)
                {
                    actualCodes.Add(category.ResponseCode);

                    screenBuilder.CurrentSegmentBuilder.AddGroupBuilder(GroupContentType.TextOnly, "text");

                    if (responseBlock.DisplayText != null)
                    {
                        await RenderBlockAsync(context, responseBlock.DisplayText, cancellationToken);
                    }
                }
            }

            return options;
        }

        /// <summary>
        /// Returns false, with no segment, for a question not visible in the block. Otherwise it
        /// builds a "-h3" segment with one text group per displayed code, stores the options and
        /// generates the display order from the codes that were collected.
        /// </summary>
        private async Task<bool> AddCodesTextAsync(IQuestionBlock questionBlock, IExecutionContext context, CancellationToken cancellationToken)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();

            if (!evaluatorContext.QuestionIsVisibleInBlock(questionBlock))
            {
                return false;
            }

            CreateSegmentForBlock(questionBlock, context, "-h3");
            var screenBuilder = context.GetExtension<IScreenBuilder>();
            var randomizer = context.GetExtension<IRandomizer>();
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

            var question = _blockFinder.FindQuestionOrBaseQuestion(questionBlock, questionBlock.QuestionNumber, variableValuesHelper.CurrentLanguage, false);
            var filterHelper = context.GetExtension<IFilterHelper>();
            // Cleared before the response walk so each question's codes start from an empty
            // filter.
            filterHelper.Clear();
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();

            var actualCodes = new List<int>();
            QuestionnaireItemOptions options = QuestionnaireItemOptions.None;

            await executeOnChildren.ExecuteAsync(question, async block =>
            {
                if (block.Element.BlockType == BlockType.Response)
                {
                    var responseBlock = block.Element as IResponseBlock;
                    // Each response overwrites options, so the last response decides. For example,
                    // a StopRandom response followed by a plain one leaves None.
                    options = await HandleResponseBlockAsync(responseBlock, context, actualCodes, cancellationToken);
                }

                return ChildExecuteResult.Continue;
            }, null, cancellationToken);

            // Language questions also take responses from list blocks under the matrix question
            // itself; only CategoryListReference children get Continue, the rest
            // ContinueOnSameLevel.
            if (question.QuestionType == QuickCodeQuestionType.Language)
            {
                await executeOnChildren.ExecuteAsync(questionBlock, async block =>
                {
                    if (block.Element.BlockType == BlockType.Response && block.Element.FindTypedParent<IListBlock>() != null)
                    {
                        var responseBlock = block.Element as IResponseBlock;
                        options = await HandleResponseBlockAsync(responseBlock, context, actualCodes, cancellationToken);
                    }

                    if (block.Element.BlockType == BlockType.CategoryListReference)
                    {
                        return ChildExecuteResult.Continue;
                    }
                    return ChildExecuteResult.ContinueOnSameLevel;
                }, null, cancellationToken);
            }

            screenBuilder.CurrentSegmentBuilder.CurrentQuestionOptions = options;
            // actualCodes holds only displayed codes, in visit order, and is used to order the
            // groups.
            screenBuilder.CurrentSegmentBuilder.GenerateDisplayOrderForGroups(questionBlock, randomizer, actualCodes);
            return true;
        }

        /// <summary>
        /// A "-h3" segment for the matrix itself comes first. Then, for each Question child, the
        /// randomizer's matrix index is set before its code segment is built. The result of
        /// AddCodesTextAsync is ignored.
        /// </summary>
        private async Task GetMatrixCodesTextsAsync(IMatrixBlock matrixBlock, IExecutionContext context, CancellationToken cancellationToken)
        {
            CreateSegmentForBlock(matrixBlock, context, "-h3");
            var randomizer = context.GetExtension<IRandomizer>();
            var executeOnChildren = context.GetExtension<IExecuteOnChildren>();

            await executeOnChildren.ExecuteAsync(matrixBlock, async block =>
            {
                if (block.Element.BlockType == BlockType.Question)
                {
                    var questionBlock = (IQuestionBlock)block.Element;
                    randomizer.SetCurrentMatrixIndex(questionBlock.QuestionNumber);
                    await AddCodesTextAsync(questionBlock, context, cancellationToken);
                }

                return ChildExecuteResult.Continue;
            }, null, cancellationToken);
        }
    }
}
