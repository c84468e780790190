/*
 * Accumulates paragraph builders and constraints for a group and builds a Group.
 * AddParagraphBuilder creates each paragraph through the paragraph builder factory, appends it and
 * makes it current; EndCurrentParagraph clears the current one. Paragraphs are built in the order
 * they were added. GenerateDisplayOrder only concatenates whatever order each paragraph builder
 * produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(GroupBuilder))]
    internal class GroupBuilder : IGroupBuilder, IDisplayOrderGenerator
    {
        private readonly IParagraphBuilderFactory _paragraphBuilderFactory;
        private readonly IList<IParagraphBuilder> _paragraphBuilders = new List<IParagraphBuilder>();
        private IList<Constraint> _constraints = new List<Constraint>();

        public GroupBuilder(IParagraphBuilderFactory paragraphBuilderFactory)
        {
            Ensure.ArgumentNotNull(paragraphBuilderFactory, "paragraphBuilderFactory");

            _paragraphBuilderFactory = paragraphBuilderFactory;
        }

        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            // Registers a delegate that resolves a GroupBuilder from the resolver each time it is
            // invoked; GroupBuilderFactory is built around this delegate.
            dependencyResolver.AddInstanceBinding<Func<GroupBuilder>>(() => dependencyResolver.Resolve<GroupBuilder>());
        }

        public GroupContentType ContentType { get; internal set; }

        public string DisplayHint { get; internal set; }

        public ISegmentBuilder SegmentBuilder { get; internal set; }

        #region IConstraintContainer Members

        public string Id
        {
            // Always null, unlike CategoryListBuilder, whose Id is its list id.
            get { return null; }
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
            get { return ConstraintContainerType.Group; }
        }

        public void RemoveConstraints(ConstraintName constraintName)
        {
            // Replaces the list with a filtered copy without the constraints whose Name matches
            // the enum value's name, so the list already handed to a built Group is left
            // unchanged.
            _constraints = _constraints.Where(c => c.Name != constraintName.ToString()).ToList();
        }

        #endregion

        #region IParagraphBuilderContainer Members

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            return AddParagraphBuilder(paragraphId, null);
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            // The new paragraph is added to the group and also becomes the target for subsequent
            // content.
            var paragraphBuilder = _paragraphBuilderFactory.CreateParagraphBuilder(paragraphId, displayHint);
            _paragraphBuilders.Add(paragraphBuilder);
            CurrentParagraphBuilder = paragraphBuilder;

            return paragraphBuilder;
        }

        public IParagraphContentContainer CurrentParagraphBuilder { get; private set; }

        public void EndCurrentParagraph()
        {
            CurrentParagraphBuilder = null;
        }

        #endregion

        public Group Build()
        {
            var group = new Group();

            group.DisplayHint = DisplayHint;
            // The constraint list itself is passed to the Group, not a copy.
            group.Constraints = _constraints;
            group.Paragraphs = BuildParagraphs();
            return group;
        }

        private IEnumerable<Paragraph> BuildParagraphs()
        {
            return _paragraphBuilders.Select(builder => builder.Build()).ToList();
        }

        #region IDisplayOrderGenerator Members

        public IEnumerable<int> GenerateDisplayOrder(IRandomizer randomizer)
        {
            // Each paragraph builder is cast to IDisplayOrderGenerator, and their sequences are
            // joined in insertion order; the concatenation is lazy.
            return _paragraphBuilders.Cast<IDisplayOrderGenerator>().SelectMany(
                    pb => pb.GenerateDisplayOrder(randomizer));
        }

        #endregion
    }
}
