/*
 * Collects the categories and position-keyed labels of one category group and turns them into a
 * CategoryGroup. Categories are appended through the category builder factory, and labels are kept
 * with at most one per LabelPosition. The label most recently selected by AddLabel serves as the
 * current paragraph container for incoming text. GenerateDisplayOrder must run before Build. It
 * fixes a permutation of the categories once and caches it in _indices. Build then reads that
 * permutation to emit categories in display order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    /// <summary>
    /// Each AddLabel call points this at the label for the requested position, and
    /// CurrentParagraphBuilder returns it.
    /// </summary>
    [Binding(typeof(CategoryGroupBuilder))]
    internal class CategoryGroupBuilder : ICategoryGroupBuilder, IDisplayOrderGenerator
    {
        private readonly IList<ICategoryBuilder> _categories = new List<ICategoryBuilder>();
        private readonly ICategoryBuilderFactory _categoryBuilderFactory;
        private readonly IDictionary<LabelPosition, ILabelBuilder<BasicParagraphContent>> _labels =
            new Dictionary<LabelPosition, ILabelBuilder<BasicParagraphContent>>();
        private readonly ILabelBuilderFactory _labelBuilderFactory;
        /// <summary>
        /// Set by the constructor, so it is never null after construction.
        /// </summary>
        private ILabelBuilder<BasicParagraphContent> _currentLabel;
        /// <summary>
        /// Display permutation: entry i holds the index into _categories of the category shown at
        /// position i. It stays null until GenerateDisplayOrder runs, and after that it is never
        /// recomputed.
        /// </summary>
        private int[] _indices;

        public CategoryGroupBuilder(ICategoryBuilderFactory categoryBuilderFactory, ILabelBuilderFactory labelBuilderFactory)
        {
            Ensure.ArgumentNotNull(categoryBuilderFactory, "categoryBuilderFactory");
            Ensure.ArgumentNotNull(labelBuilderFactory, "labelBuilderFactory");

            _categoryBuilderFactory = categoryBuilderFactory;
            _labelBuilderFactory = labelBuilderFactory;

            // Starts with a Before label, so CurrentParagraphBuilder has a container even before
            // any label is requested.
            AddLabel(LabelPosition.Before);
        }

        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            // Registers a delegate that resolves a CategoryGroupBuilder from the resolver each
            // time it is invoked; CategoryGroupBuilderFactory is built around this delegate.
            dependencyResolver.AddInstanceBinding<Func<CategoryGroupBuilder>>(() => dependencyResolver.Resolve<CategoryGroupBuilder>());
        }

        #region ICategoryGroupBuilder Members

        public void EndCurrentParagraph()
        {
            // Ends a paragraph by adding a line break to the current label's content, but only
            // when that content is a basic paragraph content builder.
            var currentContentContainer = CurrentParagraphBuilder.CurrentContentBuilder;
            var basicContentBuilderBase = currentContentContainer as IBasicParagraphContentBuilder;
            if (basicContentBuilderBase != null) // Indication that content has been added since the label was created
            {
                basicContentBuilderBase.AddLineBreak();
            }
        }

        public ISegmentBuilder SegmentBuilder { get; internal set; }

        public IParagraphContentContainer CurrentParagraphBuilder
        {
            get { return _currentLabel; }
        }

        /// <summary>
        /// Doesn't make sense for a category group but is need to be included to satisfy the IGroupContentBuilder interface
        /// </summary>
        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            throw new InvalidOperationException("Cannot create new paragraphs on a category group");
        }

        /// <summary>
        /// Doesn't make sense for a category group but is need to be included to satisfy the IGroupContentBuilder interface
        /// </summary>
        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            throw new InvalidOperationException("Cannot create new paragraphs on a category group");
        }

        public ICategoryBuilder AddCategory(bool isMultiple, bool isNotRandomized, string categoryId, bool isChecked, bool isOpen)
        {
            ICategoryBuilder categoryBuilder = _categoryBuilderFactory.CreateCategoryBuilder(
                SegmentBuilder,
                categoryId,
                isMultiple,
                isNotRandomized,
                isChecked,
                isOpen);
            _categories.Add(categoryBuilder);

            return categoryBuilder;
        }

        public void AddLabel(LabelPosition position)
        {
            // A position that already has a label is reused rather than replaced, so repeated
            // calls for one position keep appending to the same label.
            if (_labels.ContainsKey(position))
            {
                _currentLabel = _labels[position];
                return;
            }

            _currentLabel = _labelBuilderFactory.CreateLabelBuilder<BasicParagraphContent>(position);
            _labels.Add(position, _currentLabel);
            return;
        }

        public CategoryGroup Build()
        {
            var group = new CategoryGroup();

            // Enumerates categories through _indices, so GenerateDisplayOrder must have run before
            // this call.
            group.CategoryGroupId = string.Empty;
            group.Categories = BuildCategories();
            group.Labels = BuildLabels();

            return group;
        }

        public IOrderedBlock CategoryOrder { get; internal set; }

        #endregion

        public IEnumerable<ICategoryBuilder> Categories
        {
            get { return _categories; }
        }

        private IEnumerable<Label<BasicParagraphContent>> BuildLabels()
        {
            return _labels.Values.Select(builder => builder.Build()).ToList();
        }

        private static int IntegerId(string stringId)
        {
            // Parses the text after the first '-' as an integer. For example, "c-12" gives 12.
            // When there is no '-', IndexOf returns -1 and the whole string is parsed. Non-numeric
            // text makes int.Parse throw.
            int i = stringId.IndexOf('-');
            return int.Parse(stringId.Substring(i + 1), CultureInfo.InvariantCulture);
        }

        private IEnumerable<Category> BuildCategories()
        {
            return CategoryBuildersInDisplayedOrder.Select(c => c.Build()).ToList();
        }

        #region IDisplayOrderGenerator Members

        public IEnumerable<int> GenerateDisplayOrder(IRandomizer randomizer)
        {
            // The order is computed once, so later calls return the same order that Build uses.
            if (_indices == null)
            {
                int n = _categories.Count;
                // Shrinks n past the trailing run of categories that are excluded from
                // randomization. For example, five categories whose last two are excluded give n =
                // 3. An excluded category in the middle does not stop the count.
                for (; n > 0 && _categories[n - 1].IsExcludedFromRandomization; --n) ;

                // Passes the randomizer the group's ordering rule, the total category count, the
                // size of the leading block it may reorder, and every category's integer id.
                _indices = randomizer.GenerateArray(
                    CategoryOrder,
                    _categories.Count,
                    n,                         
                    _categories.Select(c => IntegerId(c.CategoryId)));
            }
            // Returns the integer category ids in display order, and CategoryListBuilder
            // concatenates these across groups.
            return CategoryBuildersInDisplayedOrder.Select(c => IntegerId(c.CategoryId)).ToList();
        }

        #endregion

        private IEnumerable<ICategoryBuilder> CategoryBuildersInDisplayedOrder
        {
            // The element t is ignored. Position i yields the category at _indices[i], so the
            // permutation must be at least as long as the category list.
            get { return _categories.Select((t, i) => _categories[_indices[i]]); }
        }
    }
}
