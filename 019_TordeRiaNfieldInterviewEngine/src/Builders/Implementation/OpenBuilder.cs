/*
 * Builds an Open answer item, a text or number input, together with its labels and constraints.
 * OpenBuilderFactory resolves the builder, maps the question type to a display hint and sets the
 * id, answer and screen. AddLabel appends a label builder, and CurrentParagraphBuilder hands back
 * the newest label, so paragraph content is written into labels only. Any attempt to add or end a
 * paragraph throws, because this item holds no paragraphs of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    /// <summary>
    /// Open Text and number controls.
    /// </summary>
    internal class OpenBuilder :
        ParagraphContentBaseBuilderBase<Open>, IOpenBuilder
    {
        private readonly ILabelBuilderFactory _labelBuilderFactory;
        private readonly IList<Constraint> _constraints = new List<Constraint>();
        /// <summary>
        /// Label builders in the order they were added. The last one is the current content target.
        /// </summary>
        private readonly IList<ILabelBuilder<BasicParagraphContent>> _labels = new List<ILabelBuilder<BasicParagraphContent>>();

        public OpenBuilder(ILabelBuilderFactory labelBuilderFactory)
        {
            Ensure.ArgumentNotNull(labelBuilderFactory, "labelBuilderFactory");
            _labelBuilderFactory = labelBuilderFactory;
        }

        public override Open Build(IRandomizer randomizer)
        {
            var result = new Open();
            // A null or empty answer produces no Answer at all. Otherwise the answer carries the
            // same id as the item; for example, answer "42" on item "Q1" gives AnswerId "Q1" and
            // Value "42".
            result.Answer = String.IsNullOrEmpty(Answer) ?
                null : new Answer
                           {
                               AnswerId = Id,
                               Value = Answer
                           };
            result.RenderingDirective = Directive;
            result.RenderingOptions = Options;
            result.ParagraphContentId = Id;
            result.Constraints = _constraints;
            result.DisplayHint = DisplayHint;
            // Deferred: labels are built each time the Labels sequence is enumerated.
            result.Labels = BuildLabels(randomizer);
            return result;
        }

        private IEnumerable<Label<BasicParagraphContent>> BuildLabels(IRandomizer randomizer)
        {
            return _labels.Select(builder => builder.Build(randomizer));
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
            get { return ConstraintContainerType.Open; }
        }

        public string DisplayHint { get; set; }

        public string Answer { get; internal set; }

        /// <summary>
        /// Each call adds a new label, which becomes the target returned by
        /// CurrentParagraphBuilder.
        /// </summary>
        public void AddLabel(LabelPosition position)
        {
            var labelBuilder = _labelBuilderFactory.CreateLabelBuilder<BasicParagraphContent>(position);
            _labels.Add(labelBuilder);
        }

        public string Id { get; internal set; }

        public void EndCurrentParagraph()
        {
            // Open items accept content only through labels, so paragraph operations are rejected.
            throw new InvalidOperationException("Cannot create new paragraphs on an open item");
        }

        public IScreenBuilder ScreenBuilder { get; internal set; }

        public IParagraphContentContainer CurrentParagraphBuilder
        {
            // AddLabel must have been called first; with no labels, the index is -1 and the list
            // indexer throws ArgumentOutOfRangeException.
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
        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> Options { get; set; }
    }

    [Binding(typeof(IOpenBuilderFactory), Behavior = BindingBehavior.Transient)]
    internal class OpenBuilderFactory : IOpenBuilderFactory
    {
        private readonly IDependencyResolver _dependencyResolver;

        public OpenBuilderFactory(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            _dependencyResolver = dependencyResolver;
        }

        public IOpenBuilder CreateOpenBuilder(IScreenBuilder screenBuilder, string id, string answer, 
            QuickCodeQuestionType questionType)
        {
            var result = _dependencyResolver.Resolve<OpenBuilder>();
            result.Answer = answer;
            // An unsupported question type makes the factory throw here, before the builder is
            // returned.
            result.DisplayHint = GetDisplayHint(questionType);
            result.Id = id;
            result.ScreenBuilder = screenBuilder;
            return result;
        }

        /// <summary>
        /// Line maps to "line", SmallOpen and Float both map to "inputtext", and Open maps to
        /// "textarea". Any other type throws ArgumentException naming questionType.
        /// </summary>
        private static string GetDisplayHint(QuickCodeQuestionType questionType)
        {
            var displayHint = questionType;
            switch(displayHint)
            {
                case QuickCodeQuestionType.Line:
                    return "line";
                case QuickCodeQuestionType.SmallOpen:
                case QuickCodeQuestionType.Float:
                    return "inputtext";
                case QuickCodeQuestionType.Open:
                    return "textarea";
                default:
                    throw new ArgumentException("Illegal question type", "questionType");
            }
        }
    }
}
