/*
 * Expands a category list reference, and also a question reference, by rendering the referenced
 * list in place. The reference argument is evaluated to a list id, and the list is looked up in
 * the current language with a fallback to the base language. The list's executing block is
 * activated, its sub-blocks are rendered, and it is deactivated again. FindAndActivate and
 * Deactivate are public through IListReferenceActivator, so other code can perform the same paired
 * steps.
 */
using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.CategoryListReference)]
    [BlockRendererDefinition(BlockType.QuestionReference)]
    internal sealed class UseCategoryListReferenceBlockRenderer : CompoundBlockRendererBase<ICategoryListReferenceBlock>, IListReferenceActivator
    {
        private readonly IBlockFinder _categoryListFinder;
        private IArgumentHelper _argumentHelper;


        public UseCategoryListReferenceBlockRenderer(IBlockRendererRegistry blockRendererRegistry, IBlockFinder categoryListFinder, IArgumentHelper argumentHelper)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(categoryListFinder, "categoryListFinder");
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");

            _argumentHelper = argumentHelper;
            _categoryListFinder = categoryListFinder;
        }

        protected override bool Render(ICategoryListReferenceBlock block, IExecutionContext context)
        {
            var categoryListBlock = FindAndActivate(block, context);

            // Null means no list was found or the list has no children; nothing was activated, so
            // there is nothing to deactivate.
            if (categoryListBlock == null)
            {
                return false;
            }

            HandleSubBlocks(categoryListBlock, context);
            Deactivate(categoryListBlock, context);

            return false;
        }

        public IListBlock FindAndActivate(ICategoryListReferenceBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var idOfCategoryList = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.ListReferenceArgument);

            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            var currentLanguage = variableValuesHelper.CurrentLanguage;

            var categoryList = _categoryListFinder.FindCategoryList(block, idOfCategoryList, currentLanguage);
            // fall back to base language if no valid translation is found

            if (categoryList == null && !string.IsNullOrEmpty(currentLanguage))
            {
                categoryList = _categoryListFinder.FindCategoryList(block, idOfCategoryList, null);
            }

            // A list without children is treated like a missing one, and its executing block is
            // never touched.
            if (categoryList == null || categoryList.FirstChild == null)
            {
                return null;
            }

            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = executingBlockContainer.GetExecutingBlock(categoryList.ExecutionId);

            if (executingBlock == null)
            {
                throw new InvalidOperationException("Could not create an executing category list");
            }

            // An active executing block means this list is already being expanded further up, for
            // example through a list that references itself; the error reports the reference's
            // line number. It also means Deactivate must follow every successful activation, or
            // the next use of the same list throws here.
            if (executingBlock.Active)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "Recursive use of Category List Reference detected at line {0}", block.LineNumber));
            }

            var ecl = executingBlock as IExecutingCategoryListReference;
            ecl.ActivateCategoryListReference(block);

            return categoryList;
        }

        public void Deactivate(IListBlock block, IExecutionContext context)
        {
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = executingBlockContainer.GetExecutingBlock(block.ExecutionId);

            executingBlock.Deactivate();
        }
    }
}
