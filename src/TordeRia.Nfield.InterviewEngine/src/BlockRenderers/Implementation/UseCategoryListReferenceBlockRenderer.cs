/*
 * Resolves a category list reference to the list it names and steps execution into that list, for
 * both screen rendering and data-map building. When the reference is entered, NextBlockAsync
 * activates the list and continues at its first child. Find evaluates the reference text and
 * splits off optional filter arguments. It then looks the list up in the current language, falls
 * back to the default language, and records filter exclusions in the filter helper. A list stays
 * active until Deactivate releases it, and activating an active list throws.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.CategoryListReference)]
    [BlockRendererDefinition(BlockType.UseCategoryListReference)]
    [DataMapRendererDefinition(BlockType.CategoryListReference)]
    [DataMapRendererDefinition(BlockType.UseCategoryListReference)]
    internal sealed class UseCategoryListReferenceBlockRenderer : CompoundBlockRendererBase<ICategoryListReferenceBlock>, IListReferenceActivator
    {
        private readonly IBlockFinder _categoryListFinder;

        private readonly IArgumentHelper _argumentHelper;

        private readonly IExpressionEvaluator _evaluator;

        public UseCategoryListReferenceBlockRenderer(
            IBlockRendererRegistry blockRendererRegistry,
            IBlockFinder categoryListFinder,
            IArgumentHelper argumentHelper,
            IExpressionEvaluator evaluator)
            : base(blockRendererRegistry)
        {
            Ensure.ArgumentNotNull(categoryListFinder, "categoryListFinder");
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            _argumentHelper = argumentHelper;
            _evaluator = evaluator;
            _categoryListFinder = categoryListFinder;
        }

        protected override Task<bool> RenderAsync(ICategoryListReferenceBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            // Empty - nothing to do
            return Task.FromResult(false);
        }

        protected override Task<IDocumentElement<IBlock>> NextBlockAsync(
            ICategoryListReferenceBlock block,
            IExecutionContext context,
            bool fromChild,
            CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Only a fresh entry into the reference activates a list. When control comes back from
            // a child, or no non-empty list is found, the base decides the next block.
            if (!fromChild)
            {
                var listBlock = FindAndActivate(block, context, true);
                if (listBlock != null)
                {
                    return Task.FromResult(listBlock.FirstChild);
                }
            }

            return base.NextBlockAsync(block, context, fromChild, cancellationToken);
        }

        /// <summary>
        /// Same as the four-argument overload with filtering switched on.
        /// </summary>
        public IListBlock Find(ICategoryListReferenceBlock block, IExecutionContext context, bool useLanguage)
        {
            return Find(block, context, useLanguage, true);
        }

        public IListBlock Find(ICategoryListReferenceBlock block, IExecutionContext context, bool useLanguage, bool applyFilter)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var filterHelper = context.GetExtension<IFilterHelper>();
            var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();
            // When useLanguage is false the language is null, so only the default-language list is
            // looked up.
            var language = useLanguage ? variableValuesHelper.CurrentLanguage : null;
            var categoryListName = _argumentHelper.GetTextArgumentValue(evaluatorContext, block.ListReferenceArgument);
            // The reference text is split at the first comma into at most two non-empty parts. For
            // example, "Brands,expr" gives the list name "Brands" and the filter "expr", while
            // text with no comma stays whole as the name.
            var args = categoryListName.Split(new[] { ',' }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (args.Length == 2)
            {
                // has filter args
                categoryListName = args[0];
                if (applyFilter)
                {
                    // Filter arguments taken from the reference text are set only when applyFilter
                    // is true, but the name is stripped of them either way.
                    filterHelper.SetFilters(args[1]);
                }
            }

            var categoryList = _categoryListFinder.FindCategoryList(block, categoryListName, language);

            // Holds the default-language list once it has been looked up, so the filter step below
            // can reuse it instead of searching again.
            IListBlock defaultLanguage = null;
            if (categoryList == null && !string.IsNullOrEmpty(language))
            {
                // if there's no category list for the current language
                // let's fallback to default language
                categoryList = defaultLanguage = _categoryListFinder.FindCategoryList(block, categoryListName, null);
            }

            var filterArgument = block.ListFilterArgument as IExpressionArgument;

            // The block's own filter expression is set regardless of applyFilter and before the
            // empty-list check, so it is set even when null is returned.
            if (filterArgument != null)
            {
                filterHelper.SetFilters(filterArgument.Expression);
            }

            // A missing list and a list with no children are treated alike: null is returned and
            // no exclusions are recorded.
            if (categoryList?.FirstChild == null)
            {
                return null;
            }

            if (applyFilter && filterHelper.HasFilters)
            {
                // we need the default language version
                // here current category list is defined for current language
                if (defaultLanguage == null)
                {
                    defaultLanguage = _categoryListFinder.FindCategoryList(block, categoryListName, null);
                }

                // Elements are visited in sibling order until the list ends or an element has no
                // content. Only response blocks are tested, and each excluded one is recorded by
                // its response code.
                var el = defaultLanguage.FirstChild;
                for (; el?.Element != null; el = el.NextSibling)
                {
                    var responseBlock = el.Element as IResponseBlock;

                    if (responseBlock != null)
                    {
                        // The response block is made current on the evaluator context so the
                        // exclusion check evaluates against it.
                        evaluatorContext.CurrentResponseBlock = responseBlock;
                        if (responseBlock.ShouldExcludeCategory(_evaluator, filterHelper, evaluatorContext))
                        {
                            filterHelper.AddExclusion(responseBlock.ResponseCode);
                        }
                    }
                }

                // Cleared after the loop so the last tested response block does not stay current
                // for later evaluations.
                evaluatorContext.CurrentResponseBlock = null;
            }
            
            return categoryList;
        }

        public IListBlock FindAndActivate(ICategoryListReferenceBlock block, IExecutionContext context, bool useLanguage)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            var list = Find(block, context, useLanguage);
            if (list != null)
            {
                var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
                var executingBlock = executingBlockContainer.GetExecutingBlock(list.ExecutionId)
                    ?? throw new InvalidOperationException("Could not create an executing category list");

                // If the executing list is still active, the reference was reached again while
                // that list was in use. This is reported as recursive use, with the reference's
                // line number.
                if (executingBlock.Active)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Recursive use of Category List Reference detected at line {block.LineNumber}"));
                }

                // Only executing blocks that implement IExecutingCategoryListReference are handed
                // the reference block that activated them.
                if (executingBlock is IExecutingCategoryListReference executingCategoryListRef)
                {
                    executingCategoryListRef.ActivateCategoryListReference(block);
                }
            }

            return list;
        }

        /// <summary>
        /// Releases the executing block of a list returned by FindAndActivate, so that list can be
        /// activated again. The block passed in is the list, not the reference.
        /// </summary>
        public void Deactivate(IListBlock block, IExecutionContext context)
        {
            var executingBlockContainer = context.GetExtension<IExecutingBlockContainer>();
            var executingBlock = executingBlockContainer.GetExecutingBlock(block.ExecutionId);
            executingBlock.Deactivate();
        }
    }
}
