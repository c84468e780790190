/*
 * Builds one answer category of a category group. Its text goes into a single label, created on
 * the first access to CurrentParagraphBuilder. Constraints are collected through AddConstraint.
 * Build produces a Category whose answer is filled in only when the category is checked. Ending or
 * adding paragraphs is refused, because content can only reach a category through that one label.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal class CategoryBuilder : ICategoryBuilder
    {
        private readonly ILabelBuilderFactory _labelBuilderFactory;

        private readonly IList<Constraint> _constraints = new List<Constraint>();
        internal IList<ILabelBuilder<CategoryLabelContentBase>> Labels { get; private set; }
        
        public CategoryBuilder(ILabelBuilderFactory labelBuilderFactory)
        {
            Ensure.ArgumentNotNull(labelBuilderFactory, "labelBuilderFactory");

            _labelBuilderFactory = labelBuilderFactory;

            Labels = new List<ILabelBuilder<CategoryLabelContentBase>>();
        }

        public void EndCurrentParagraph()
        {
            throw new System.InvalidOperationException("Cannot end a paragraph on a category");
        }

        public IScreenBuilder ScreenBuilder { get; internal set; }

        public IParagraphContentContainer CurrentParagraphBuilder 
        {
            get
            {
                // The label is created lazily at LabelPosition.None; every call after the first
                // returns that same label.
                if (Labels.Count == 0)
                {
                    Labels.Add(_labelBuilderFactory.CreateLabelBuilder<CategoryLabelContentBase>(LabelPosition.None));
                }

                return Labels[0];
            }
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            throw new System.InvalidOperationException("Cannot create new paragraphs on a category");
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            throw new System.InvalidOperationException("Cannot create new paragraphs on a category");
        }

        public string CategoryId { get; internal set; }

        public bool IsChecked { get; internal set; }

        public bool IsExcludedFromRandomization { get; internal set; }

        /// <summary>
        /// A checked category gets an answer whose AnswerId and Value are both the category id; an
        /// unchecked one has a null Answer. The Category takes the builder's constraint list
        /// itself, so constraints added later also appear on it.
        /// </summary>
        public Category Build(IRandomizer randomizer)
        {
            return new Category
            {
                CategoryId = CategoryId,
                Answer = IsChecked ? new Answer{ AnswerId = CategoryId, Value = CategoryId} : null,
                Constraints = _constraints,
                Labels = BuildLabels(randomizer)
            };
        }

        /// <summary>
        /// Labels are built by a lazy Select, again each time the result is enumerated.
        /// </summary>
        private IEnumerable<Label<CategoryLabelContentBase>> BuildLabels(IRandomizer randomizer)
        {
            return Labels.Select(builder => builder.Build(randomizer));
        }

        public string Id
        {
            get { return CategoryId; }
        }

        public void AddConstraint(Constraint constraint)
        {
            _constraints.Add(constraint);
        }

        public IEnumerable<Constraint> Constraints
        {
            get { return _constraints; }
        }

        public ConstraintContainerType ContainerType
        {
            get { return ConstraintContainerType.Category; }
        }
    }
}
