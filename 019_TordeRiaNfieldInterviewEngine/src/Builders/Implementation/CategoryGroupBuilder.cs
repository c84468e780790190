/*
 * Builds a group of categories with labels at several positions. Categories come from the category
 * builder factory with this group's screen builder. Labels are kept one per position, and AddLabel
 * selects which one receives content. Build orders the categories through the randomizer using
 * CategoryOrder, computing that order once and reusing it on later builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal class CategoryGroupBuilder : ICategoryGroupBuilder
    {
        readonly ICategoryBuilderFactory _categoryBuilderFactory;
        private readonly ILabelBuilderFactory _labelBuilderFactory;

        readonly IList<ICategoryBuilder> _categories = new List<ICategoryBuilder>();
        private readonly IDictionary<LabelPosition, ILabelBuilder<BasicParagraphContent>> _labels = new Dictionary<LabelPosition, ILabelBuilder<BasicParagraphContent>>();
        /// <summary>
        /// The label that content currently goes to; it is set in the constructor, so it is not
        /// null after construction.
        /// </summary>
        private ILabelBuilder<BasicParagraphContent> _currentLabel;

        /// <summary>
        /// Order of category positions returned by the randomizer, filled on the first Build and
        /// kept for later ones.
        /// </summary>
        private int[] _indices;

        public CategoryGroupBuilder(ICategoryBuilderFactory categoryBuilderFactory, ILabelBuilderFactory labelBuilderFactory)
        {
            Ensure.ArgumentNotNull(categoryBuilderFactory, "categoryBuilderFactory");
            Ensure.ArgumentNotNull(labelBuilderFactory, "labelBuilderFactory");

            _categoryBuilderFactory = categoryBuilderFactory;
            _labelBuilderFactory = labelBuilderFactory;

            // Starts with a top label so that CurrentParagraphBuilder has a target before any call
            // to AddLabel.
            AddLabel(LabelPosition.Top);
        }

        public void EndCurrentParagraph()
        {
            // Ending a paragraph appends a line break to the current label's content when that
            // content is a basic paragraph; otherwise nothing happens.
            var builder = CurrentParagraphBuilder.CurrentContentBuilder as IBasicParagraphContentBuilder;

            if (builder != null)
            {
                builder.AddLineBreak();
            }
        }

        public IScreenBuilder ScreenBuilder { get; internal set; }

        public IParagraphContentContainer CurrentParagraphBuilder
        {
            get { return _currentLabel; }
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            throw new System.InvalidOperationException("Cannot create new paragraphs on a category group");
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            throw new System.InvalidOperationException("Cannot create new paragraphs on a category group");
        }

        public ICategoryBuilder AddCategory(bool isMultiple, bool isNotRandomized, string categoryId, bool isChecked)
        {
            var categoryBuilder = _categoryBuilderFactory.CreateCategoryBuilder(ScreenBuilder, categoryId, isMultiple,
                                                                                isNotRandomized, isChecked);
            _categories.Add(categoryBuilder);
            return categoryBuilder;
        }

        public void AddLabel(LabelPosition position)
        {
            // Returning to a position that already has a label reuses it, so later content is
            // appended there rather than starting a new label.
            if (_labels.ContainsKey(position))
            {
                _currentLabel = _labels[position];
            }
            else
            {
                _currentLabel = _labelBuilderFactory.CreateLabelBuilder<BasicParagraphContent>(position);
                _labels.Add(position, _currentLabel);
            }
        }

        public CategoryGroup Build(IRandomizer randomizer)
        {
            return new CategoryGroup
            {
                CategoryGroupId = string.Empty,
                Categories = BuildCategories(randomizer),
                Labels = BuildLabels(randomizer)
            };
        }

        public Order CategoryOrder { get; internal set; }

        private IEnumerable<Label<BasicParagraphContent>> BuildLabels(IRandomizer randomizer)
        {
            return _labels.Values.Select(builder => builder.Build(randomizer));
        }

        private IEnumerable<Category> BuildCategories(IRandomizer randomizer)
        {
            Ensure.ArgumentNotNull(randomizer, "randomizer");

            if (_indices == null)
            {
                // endIndex marks where the trailing run of categories excluded from randomization
                // starts. With five categories whose last two are excluded, it is 3, and 3 is
                // passed along with the count 5. Only a run at the end counts: an excluded
                // category followed by one that is not excluded leaves endIndex unchanged.
                int endIndex = _categories.Count;

                while (endIndex > 0 && _categories[endIndex - 1].IsExcludedFromRandomization)
                {
                    endIndex--;
                }

                _indices = randomizer.GenerateArray(CategoryOrder, _categories.Count, endIndex);
            }

            // Position i of the result is the category at _indices[i]; each category is built only
            // when the result is enumerated.
            return _categories.Select((t, i) => _categories[_indices[i]].Build(randomizer));
        }

        public IEnumerable<ICategoryBuilder> Categories
        {
            get
            {
                return _categories;
            }
        }
    }
}
