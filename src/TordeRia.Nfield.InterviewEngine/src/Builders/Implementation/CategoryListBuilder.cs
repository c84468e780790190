/*
 * Builds a CategoryList from groups of categories. It also carries the list's rendering directive,
 * options, constraints and answer order. New groups come from AddGroup, and CurrentGroup tracks
 * where label text goes. Reading CurrentParagraphBuilder can start a new group, and
 * EndCurrentParagraph clears the current one. GenerateDisplayOrder fixes the group permutation
 * once, then concatenates each group's category ids in that order. Build relies on that
 * permutation, so GenerateDisplayOrder must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(CategoryListBuilder))]
    internal class CategoryListBuilder : ParagraphContentBaseBuilderBase<CategoryList>, ICategoryListBuilder
    {
        private readonly ICategoryGroupBuilderFactory _groupBuilderFactory;
        private readonly IList<ICategoryGroupBuilder> _groupBuilders = new List<ICategoryGroupBuilder>();
        private IList<Constraint> _constraints = new List<Constraint>();
        /// <summary>
        /// Group display permutation, filled once by GenerateDisplayOrder; entry i is the index
        /// into _groupBuilders of the group shown at position i.
        /// </summary>
        private int[] _indices;

        public CategoryListBuilder(ICategoryGroupBuilderFactory groupBuilderFactory)
        {
            Ensure.ArgumentNotNull(groupBuilderFactory, "groupBuilderFactory");

            _groupBuilderFactory = groupBuilderFactory;
        }

        public override CategoryList Build()
        {
            CategoryList list = new CategoryList();

            list.RenderingDirective = Directive;
            list.RenderingOptions = Options;
            list.ParagraphContentId = ListId;
            list.DisplayHint = DisplayHint;
            // Reads _indices through GroupBuildersInDisplayedOrder, so GenerateDisplayOrder must
            // have run first.
            list.Groups = BuildGroups();
            // Hands over the builder's current constraint list itself rather than a copy.
            list.Constraints = _constraints;
            list.AnswerOrder = AnswerOrder;

            return list;
        }

        private IEnumerable<CategoryGroup> BuildGroups()
        {
            return GroupBuildersInDisplayedOrder.Select(gb => gb.Build()).ToList();
        }

        public override IEnumerable<int> GenerateDisplayOrder(IRandomizer randomizer)
        {
            Ensure.ArgumentNotNull(randomizer, "randomizer");

            if (_indices == null)
                _indices = randomizer.GenerateArray(GroupOrder, _groupBuilders.Count, _groupBuilders.Count, null);

            // Each group builder must implement IDisplayOrderGenerator for the cast. SelectMany is
            // lazy, so each group's own order is generated only when the result is enumerated. For
            // example, groups shown in order B, A yield B's category ids followed by A's.
            return GroupBuildersInDisplayedOrder.Cast<IDisplayOrderGenerator>().SelectMany(
                    dog => dog.GenerateDisplayOrder(randomizer));
        }

        private IEnumerable<ICategoryGroupBuilder> GroupBuildersInDisplayedOrder
        {
            get { return _groupBuilders.Select((t, i) => _groupBuilders[_indices[i]]); }
        }

        #region ICategoryListBuilder Members

        public string AnswerOrder { get; set; }

        #endregion

        #region ICategoryGroupBuilder Members

        public void EndCurrentParagraph()
        {
            // With no current group, CurrentParagraphBuilder returns null, and the next
            // AddParagraphBuilder starts a fresh group.
            CurrentGroup = null;
        }

        public IParagraphContentContainer CurrentParagraphBuilder
        {
            get
            {
                // Reading this property can change state. While the current group has no
                // categories, the group's Before label becomes current. Once it has categories, a
                // new group with the same category order is created and becomes current. So label
                // text after categories begins a new group.
                if (CurrentGroup != null)
                {
                    if (!CurrentGroup.Categories.GetEnumerator().MoveNext()) // Group > Categories is empty
                        CurrentGroup.AddLabel(LabelPosition.Before);
                    else
                        CurrentGroup = AddGroup(CurrentGroup.CategoryOrder);

                    return CurrentGroup.CurrentParagraphBuilder;
                }
                return null;
            }
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            return AddParagraphBuilder(paragraphId, null);
        }

        /// <summary>
        /// Both arguments are ignored. If no group is current, a group with no category order is
        /// created, and its Before label is selected.
        /// </summary>
        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            if (CurrentGroup == null)
            {
                CurrentGroup = AddGroup(null);
                CurrentGroup.AddLabel(LabelPosition.Before);
            }
            return CurrentGroup.CurrentParagraphBuilder;
        }

        public ISegmentBuilder SegmentBuilder { get; internal set; }

        #endregion

        public ICategoryGroupBuilder AddGroup(IOrderedBlock categoryOrder)
        {
            // The new group shares this list's segment builder and becomes CurrentGroup.
            CurrentGroup = _groupBuilderFactory.CreateGroup(SegmentBuilder, categoryOrder);
            _groupBuilders.Add(CurrentGroup);

            // Resets the segment's cumulative item options each time a group starts.
            SegmentBuilder.CumulativeItemOptions = QuestionnaireItemOptions.None;

            return CurrentGroup;
        }

        public ICategoryGroupBuilder CurrentGroup { get; private set; }

        public string DisplayHint { get; internal set; }

        public string ListId { get; internal set; }

        public IOrderedBlock GroupOrder { get; internal set; }

        public string Id
        {
            get { return ListId; }
        }

        #region IConstraintContainer Members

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
            get { return ConstraintContainerType.CategoryList; }
        }

        public void RemoveConstraints(ConstraintName constraintName)
        {
            // Replaces the list with a filtered copy, dropping every constraint whose Name equals
            // the enum value's name; earlier references to the old list keep their contents.
            _constraints = _constraints.Where(c => c.Name != constraintName.ToString()).ToList();
        }

        #endregion

        public IEnumerable<ICategoryGroupBuilder> CategoryGroups
        {
            get { return _groupBuilders; }
        }

        public string Directive { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Options { get; set; }
    }
}
