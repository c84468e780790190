/*
 * Builds an Open answer item for one question, together with its constraints, rendering settings,
 * filter and labels. OpenBuilderFactory sets Id, Answer and DisplayHint. Labels are appended with
 * AddLabel, and the most recent one acts as the current paragraph container. An open item holds no
 * paragraphs, so the paragraph-creation and paragraph-ending members all throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(OpenBuilder))]
    internal class OpenBuilder : ParagraphContentBaseBuilderBase<Open>, IOpenBuilder
    {
        private IList<Constraint> _constraints = new List<Constraint>();
        private readonly ILabelBuilderFactory _labelBuilderFactory;
        private readonly IList<ILabelBuilder<BasicParagraphContent>> _labels = new List<ILabelBuilder<BasicParagraphContent>>();
        
        public OpenBuilder(ILabelBuilderFactory labelBuilderFactory)
        {
            Ensure.ArgumentNotNull(labelBuilderFactory, "labelBuilderFactory");
            _labelBuilderFactory = labelBuilderFactory;
        }

        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            // Registers a delegate that resolves an OpenBuilder from the resolver on every call;
            // OpenBuilderFactory is constructed with it.
            dependencyResolver.AddInstanceBinding<Func<OpenBuilder>>(() => dependencyResolver.Resolve<OpenBuilder>());
        }

        public override Open Build()
        {
            Open open = new Open();

            // A null or empty answer produces no Answer object. Otherwise the answer is keyed by
            // the item's Id, the same value used as ParagraphContentId.
            open.Answer = string.IsNullOrEmpty(Answer) ? null : new Answer { AnswerId = Id, Value = Answer };
            open.RenderingDirective = Directive;
            open.RenderingOptions = Options;
            open.ParagraphContentId = Id;
            open.Constraints = _constraints;
            open.DisplayHint = DisplayHint;
            open.Filter = Filter;
            open.Labels = BuildLabels();

            return open;
        }

        private IEnumerable<Label<BasicParagraphContent>> BuildLabels()
        {
            return _labels.Select(builder => builder.Build()).ToList();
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
            get { return ConstraintContainerType.Open; }
        }

        public void RemoveConstraints(ConstraintName constraintName)
        {
            // Replaces the list with a filtered copy that omits every constraint whose Name
            // matches the enum value's name.
            _constraints = _constraints.Where(c => c.Name != constraintName.ToString()).ToList();
        }

        #endregion

        public string DisplayHint { get; set; }

        public string Answer { get; internal set; }

        public void AddLabel(LabelPosition position)
        {
            // Unlike CategoryGroupBuilder, positions are not deduplicated: each call appends a new
            // label, even for a position already used.
            ILabelBuilder<BasicParagraphContent> builder = _labelBuilderFactory.CreateLabelBuilder<BasicParagraphContent>(position);
            _labels.Add(builder);
        }

        public string Id { get; internal set; }

        public void EndCurrentParagraph()
        {
            throw new InvalidOperationException("Cannot create new paragraphs on an open item");
        }

        public ISegmentBuilder SegmentBuilder { get; internal set; }

        public IParagraphContentContainer CurrentParagraphBuilder
        {
            // Returns the last label added. With no labels the index is -1, and the list indexer
            // throws ArgumentOutOfRangeException, so AddLabel must be called before this property
            // is read.
            get { return _labels[_labels.Count - 1]; }
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId)
        {
            throw new InvalidOperationException("Cannot create new paragraphs on an open item");
        }

        public IParagraphContentContainer AddParagraphBuilder(string paragraphId, string displayHint)
        {
            throw new InvalidOperationException("Cannot create new paragraphs on an open item");
        }

        public string Directive { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Options { get; set; }
    }
}
