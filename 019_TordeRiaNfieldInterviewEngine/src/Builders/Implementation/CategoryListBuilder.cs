/*
 * Builds a CategoryList from an ordered set of category group builders. AddGroup gets each group
 * from the factory, makes it CurrentGroup and clears the cumulative item options on the screen's
 * current segment. Paragraph requests go to the current group, and a group is opened automatically
 * when none exists. Build copies the list settings and builds the groups in the order held in
 * _indices. That order is computed on the first build and then reused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal class CategoryListBuilder :
        ParagraphContentBaseBuilderBase<CategoryList>, ICategoryListBuilder
    {
        private readonly ICategoryGroupBuilderFactory _groupBuilderFactory;
        private readonly IList<ICategoryGroupBuilder> _groupBuilders = new List<ICategoryGroupBuilder>();
        private readonly IList<Constraint> _constraints = new List<Constraint>();

        /// <summary>
        /// Maps output position to group builder index. It is filled on the first BuildGroups call
        /// and kept, so every later build uses the same group order.
        /// </summary>
        private int[] _indices;

        public CategoryListBuilder(ICategoryGroupBuilderFactory groupBuilderFactory)
        {
            Ensure.ArgumentNotNull(groupBuilderFactory, "groupBuilderFactory");
            _groupBuilderFactory = groupBuilderFactory;
        }

        public override CategoryList Build(IRandomizer randomizer)
        {
            var cl = new CategoryList();
            cl.RenderingDirective = Directive;
            cl.RenderingOptions = Options;
            cl.ParagraphContentId = ListId;
            cl.DisplayHint = DisplayHint;
            cl.Groups = BuildGroups(randomizer);
            // The list instance itself is shared, so constraints added after Build still show up
            // in the built list.
            cl.Constraints = _constraints;
            return cl;
        }

        private IEnumerable<CategoryGroup> BuildGroups(IRandomizer randomizer)
        {
            // The indices are computed now, not when the result is enumerated. Position i takes
            // builder _indices[i]: if the array is {2,0,1}, the third builder's group comes first.
            if (_indices == null)
                _indices = randomizer.GenerateArray(GroupOrder, _groupBuilders.Count, _groupBuilders.Count);
            // Deferred: each group builder's Build runs every time the returned sequence is
            // enumerated.
            return _groupBuilders.Select((t, i) => _groupBuilders[_indices[i]].Build(randomizer));
        }

        public void EndCurrentParagraph()
        {
            // With CurrentGroup null, CurrentParagraphBuilder returns null and the next
            // AddParagraphBuilder opens a fresh group.
            CurrentGroup = null;
        }

        public IParagraphContentContainer CurrentParagraphBuilder
        {
            get
            {
                if (CurrentGroup != null)
                {
                    // Checks for at least one category without counting them. A group that already
                    // has categories is replaced by a new group with the same category order. An
                    // empty group instead gets another Pre label to write into.
                    if (CurrentGroup.Categories.GetEnumerator().MoveNext())
                        CurrentGroup = AddGroup(CurrentGroup.CategoryOrder);
                    else
                        CurrentGroup.AddLabel(LabelPosition.Pre);
                    return CurrentGroup.CurrentParagraphBuilder;
                }

                return null;
            }
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            return AddParagraphBuilder(paragraphId, null);
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            // The id and hint are ignored here; content always goes into the current group's
            // paragraph builder.
            Unused.Parameters(paragraphId, displayHint);
            var groupBuilder = CurrentGroup;
            if (groupBuilder == null)
            {
                // With no open group, one is created with no ordering and given a Pre label, so
                // that it has a paragraph container to return.
                groupBuilder = AddGroup(QuickCode.Order.None);
                groupBuilder.AddLabel(LabelPosition.Pre);
            }
            return groupBuilder.CurrentParagraphBuilder;
        }

        public IScreenBuilder ScreenBuilder { get; internal set; }

        public ICategoryGroupBuilder AddGroup(Order categorieOrder)
        {
            CurrentGroup = _groupBuilderFactory.CreateGroup(ScreenBuilder, categorieOrder);
            _groupBuilders.Add(CurrentGroup);
            // ScreenBuilder and its CurrentSegmentBuilder must already be set, or this line
            // throws.
            ScreenBuilder.CurrentSegmentBuilder.CumulativeItemOptions = QuestionnaireItemOptions.None;
            return CurrentGroup;
        }

        public ICategoryGroupBuilder CurrentGroup { get; private set; }
        public string DisplayHint { get; internal set; }
        public string ListId { get; internal set; }
        public Order GroupOrder { get; internal set; }

        public string Id
        {
            get { return ListId; }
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
            get { return ConstraintContainerType.CategoryList; }
        }

        public IEnumerable<ICategoryGroupBuilder> CategoryGroups
        {
            get { return _groupBuilders; }
        }

        public string Directive { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<KeyValuePair<string, string>> Options { get; set; }
    }
}
