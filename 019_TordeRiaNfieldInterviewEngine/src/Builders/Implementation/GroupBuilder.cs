/*
 * Collects paragraph builders and constraints for one group and turns them into a Group.
 * AddParagraphBuilder creates a paragraph builder through the factory, appends it and makes it
 * current until EndCurrentParagraph clears it. Build passes the constraint list by reference and
 * produces the paragraphs lazily, in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal class GroupBuilder :
        IGroupBuilder
    {
        private readonly IParagraphBuilderFactory _paragraphBuilderFactory;
        private readonly IList<IParagraphBuilder> _paragraphBuilders = new List<IParagraphBuilder>();
        private readonly IList<Constraint> _constraints = new List<Constraint>();

        public GroupBuilder(IParagraphBuilderFactory paragraphBuilderFactory)
        {
            Ensure.ArgumentNotNull(paragraphBuilderFactory, "paragraphBuilderFactory");
            _paragraphBuilderFactory = paragraphBuilderFactory;
        }

        public GroupContentType ContentType { get; internal set; }
        public string DisplayHint { get; internal set; }

        public IScreenBuilder ScreenBuilder { get; internal set; }

        /// <summary>
        /// Because Id is null, ScreenBuilder.FindConstraint only finds this container's constraints
        /// when it is called with a null container id.
        /// </summary>
        public string Id
        {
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

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            return AddParagraphBuilder(paragraphId, null);
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            var builder = _paragraphBuilderFactory.CreateParagraphBuilder(paragraphId, displayHint);
            _paragraphBuilders.Add(builder);
            // The new builder is both stored for Build and returned as the current target for
            // content.
            return CurrentParagraphBuilder = builder;
        }

        public IParagraphContentContainer CurrentParagraphBuilder { get; private set; }

        public void EndCurrentParagraph()
        {
            CurrentParagraphBuilder = null;
        }

        public Group Build(IRandomizer randomizer)
        {
            return new Group
                       {
                           DisplayHint = DisplayHint,
                           Constraints = _constraints,
                           Paragraphs = BuildParagraphs(randomizer)
                       };
        }

        private IEnumerable<Paragraph> BuildParagraphs(IRandomizer randomizer)
        {
            // Deferred: each paragraph builder's Build runs whenever the result is enumerated.
            return _paragraphBuilders.Select(builder => builder.Build(randomizer));
        }
    }
}
