/*
 * Assembles one interview Screen from segment builders, buttons and constraints while attached as
 * an extension of an ExecutionContext. The randomizer and variable values helper are looked up
 * from that context on first use and then cached. Constraints are routed through AddConstraint,
 * which records each container once, so FindConstraint can search them later by container id and
 * name. Start-group transfer and the current heading are one-shot values, cleared by the read that
 * returns them. Build turns only the current segment builder into the active segment.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    internal class ScreenBuilder :
        IScreenBuilder, IRenderingDirectivesContainer, IExtension<ExecutionContext>
    {
        private readonly ISegmentBuilderFactory _segmentBuilderFactory;
        private readonly IList<ISegmentBuilder> _segmentBuilders = new List<ISegmentBuilder>();
        private readonly IList<IConstraintContainer> _constraintContainers = new List<IConstraintContainer>();
        private readonly IList<ButtonDefinition> _buttons = new List<ButtonDefinition>();
        /// <summary>
        /// One-shot flag, set by TransferUnrenderedStartGroup and cleared by
        /// UseTransferedStartGroup.
        /// </summary>
        private bool _transferedStartGroup;
        /// <summary>
        /// Heading held until UseCurrentHeading returns it and clears it.
        /// </summary>
        private ICompoundBlock _currentHeading;
        /// <summary>
        /// Set by Attach and cleared by Detach; Build and the lazy lookups need it to be set.
        /// </summary>
        internal IExecutionContext ExecutionContext;
        internal IRandomizer _randomizer;
        private IVariableValuesHelper _variableValuesHelper;

        public ScreenBuilder(ISegmentBuilderFactory segmentBuilderFactory)
        {
            Ensure.ArgumentNotNull(segmentBuilderFactory, "segmentBuilderFactory");
            _segmentBuilderFactory = segmentBuilderFactory;
        }

        private IRandomizer Randomizer
        {
            // Looked up from the context on first use and cached; Detach clears the cache so a new
            // owner supplies its own randomizer.
            get { return _randomizer ?? (_randomizer = ExecutionContext.GetExtension<IRandomizer>()); }
        }

        private IVariableValuesHelper VariableValuesHelper
        {
            // Looked up from the context on first use and then cached.
            get { return _variableValuesHelper ?? (_variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>()); }
        }

        public string ScreenId { get; internal set; }
        public string CurrentStyleId { get; set; }
        public QuestionnaireItemOptions CurrentQuestionOptions { get; set; }
        public IEnumerable<Segment> PreviousSegments { get; set; }

        #region IScreenBuilder Members

        public IEnumerable<ButtonDefinition> Buttons
        {
            get { return _buttons; }
        }

        public void AddButtons(IEnumerable<ButtonDefinition> buttons)
        {
            Ensure.ArgumentNotNull(buttons, "buttons");
            foreach (var button in buttons)
            {
                _buttons.Add(button);
            }
        }

        public IEnumerable<ErrorMessageDefinition> ErrorMessages { get; set; }
        public ISegmentBuilder CurrentSegmentBuilder { get; private set; }

        public ISegmentBuilder AddSegmentBuilder(string segmentId)
        {
            // The screen passes itself in so the segment can reach it. The new segment becomes the
            // current one.
            var result = _segmentBuilderFactory.CreateSegmentBuilder(segmentId, this);
            _segmentBuilders.Add(result);
            return CurrentSegmentBuilder = result;
        }

        public Screen Build()
        {
            // AddSegmentBuilder must have run first. Earlier segment builders are not built here;
            // past segments come only from PreviousSegments.
            var activeSegment = CurrentSegmentBuilder.Build(Randomizer);
            activeSegment.IsActive = true;
            return new Screen
            {
                ScreenId = ScreenId,
                Buttons = LocalizeButtons(Buttons, ExecutionContext),
                PreviousSegments = PreviousSegments,
                ActiveSegment = activeSegment,
                TextDirection = ExecutionContext.IsRightToLeft ? "RTL" : "LTR",
                Template = ExecutionContext.MakeFullTemplateName(ExecutionContext.TemplateName),
                Theme = (ExecutionContext.ThemeName ?? string.Empty).ToUpperInvariant()
            };
        }

        public IEnumerable<IConstraintContainer> ConstraintContainers
        {
            get { return _constraintContainers; }
        }

        /// <summary>
        /// The constraint name is the enum value's text. The container is listed only once however
        /// many constraints it gets, and the constraint itself is stored on the container.
        /// </summary>
        public void AddConstraint(IConstraintContainer constraintContainer, ConstraintName name, string value)
        {
            Constraint constraint = new Constraint
                                        {
                                            Name = name.ToString(),
                                            Value = value,
                                        };
            if (!_constraintContainers.Contains(constraintContainer))
                _constraintContainers.Add(constraintContainer);
            constraintContainer.AddConstraint(constraint);
        }

        public Constraint FindConstraint(string containerId, ConstraintName name)
        {
            Constraint constraint = null;
            var nameAsString = name.ToString();
            foreach (var container in _constraintContainers)
            {
                // A null containerId searches every container. Otherwise the ids are compared
                // case-insensitively, so "Q1" matches "q1".
                if (containerId == null || string.Equals(container.Id, containerId, System.StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var constrainttInContianer in container.Constraints)
                    {
                        if (constrainttInContianer.Name.Equals(nameAsString, System.StringComparison.OrdinalIgnoreCase))
                        {
                            constraint = constrainttInContianer;
                            // The break only leaves the inner loop. The search goes on through
                            // later containers, so when two containers both match, the later one's
                            // constraint is returned.
                            break;
                        }
                    }
                }
            }
            return constraint;
        }

        public void TransferUnrenderedStartGroup()
        {
            _transferedStartGroup = true;
        }

        /// <summary>
        /// The finally block clears the flag after the value is read, so a second call returns
        /// false until TransferUnrenderedStartGroup runs again.
        /// </summary>
        public bool UseTransferedStartGroup()
        {
            var result = _transferedStartGroup;
            try
            {
                return result;
            }
            finally
            {
                _transferedStartGroup = false;
            }
        }
        public void RegisterHeading(ICompoundBlock heading)
        {
            _currentHeading = heading;
        }

        /// <summary>
        /// Returns the registered heading once; the next call returns null until RegisterHeading is
        /// called again.
        /// </summary>
        public ICompoundBlock UseCurrentHeading()
        {
            var result = _currentHeading;
            try
            {
                return result;
            }
            finally
            {
                _currentHeading = null;
            }
        }

        private IEnumerable<Button> LocalizeButtons(IEnumerable<ButtonDefinition> buttons, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(context, "context");
            // The language is read once per build, but the buttons are localized lazily when the
            // Buttons sequence is enumerated.
            var languageCode = VariableValuesHelper.CurrentLanguage;
            // The survey must implement ILanguageLocalizationProvider; otherwise this cast throws
            // InvalidCastException.
            return buttons.Select(button => ((ILanguageLocalizationProvider)context.Survey).GetLocalizedButton(button, languageCode));
        }

        #endregion

        #region IExtension<ExecutionContext> Members

        public void Attach(ExecutionContext owner)
        {
            ExecutionContext = owner;
        }

        /// <summary>
        /// Clears the context and the cached randomizer so nothing from this owner carries over to
        /// the next Attach.
        /// </summary>
        public void Detach(ExecutionContext owner)
        {
            ExecutionContext = null;
            _randomizer = null;
        }

        #endregion

        public string Directive { get; set; }

        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> Options { get; set; }
    }
}
