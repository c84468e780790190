/*
 * Builds one segment of a screen. SegmentBuilder keeps group builders in the order they are added
 * and tracks several pieces of state while items are added: the current group, a stack of
 * paragraph containers, the rendering-directive target, a pending heading and the constraint
 * containers. GenerateDisplayOrderForGroups can store a permutation from the randomizer, and
 * GroupBuilders and Build then follow it. The transferred start group flag and the registered
 * heading are cleared when they are read. SegmentBuilderFactory gets instances through the Func
 * delegate registered by Init and sets the id, the owning screen and the first-in-block flag.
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
    [Binding(typeof(SegmentBuilder))]
    internal class SegmentBuilder : ISegmentBuilder, ICustomPropertiesContainer, IVariableNameContainer, IIdContainer, IRenderingDirectivesContainer, IDisplayOrderGenerator
    {
        private readonly IGroupBuilderFactory _groupBuilderFactory;

        private readonly IList<IGroupBuilder> _groupBuilders = new List<IGroupBuilder>();
        private readonly Stack<IParagraphBuilderContainer> _paragraphBuilderContainerStack = new Stack<IParagraphBuilderContainer>();
        /// <summary>
        /// -1 means no boundary has been marked yet. MarkRandomizeEnd and MarkSortEnd record the
        /// group count only on their first call.
        /// </summary>
        private int _randomizeEnd = -1;
        private int _sortEnd = -1;
        /// <summary>
        /// Stays null until display order is generated. After that, position i shows the group at
        /// index _indices[i].
        /// </summary>
        private int[] _indices;
        private IParagraphBuilderContainer _paragraphBuilderContainer;
        private IRenderingDirectivesContainer _currentRenderingDirectivesContainer;
        private bool _transferedStartGroup;
        private ICompoundBlock _currentHeading;
        private string _variableName = string.Empty;
        private string _scriptId = string.Empty;

        private readonly IList<ButtonDefinition> _buttons = new List<ButtonDefinition>();
        private readonly IList<KeyValuePair<string, string>> _customProperties = new List<KeyValuePair<string, string>>();
        private readonly IList<IConstraintContainer> _constraintContainers = new List<IConstraintContainer>();

        public string VariableName { get { return _variableName; } }
        public IEnumerable<KeyValuePair<string, string>> CustomProperties { get { return _customProperties; } }
        public string ScriptId { get { return _scriptId; } }

        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            dependencyResolver.AddInstanceBinding<Func<SegmentBuilder>>(() => dependencyResolver.Resolve<SegmentBuilder>());
        }

        public SegmentBuilder(IGroupBuilderFactory groupBuilderFactory)
        {
            Ensure.ArgumentNotNull(groupBuilderFactory, "groupBuilderFactory");
            _groupBuilderFactory = groupBuilderFactory;
        }

        public void GenerateDisplayOrderForGroups(IOrderedBlock orderSpecification, IRandomizer randomizer, IEnumerable<int> originalValues)
        {
            // A segment is always either randomized or sorted.
            if(CurrentQuestionOptions.HasFlag(QuestionnaireItemOptions.StopSort))
            {
                // Whichever boundary is chosen is fixed at the current group count if it is not
                // marked yet, and it is passed to the randomizer with the total. Example: with 5
                // groups and no mark, GenerateArray gets a count of 5 and a boundary of 5.
                MarkSortEnd();
                _indices = randomizer.GenerateArray(orderSpecification, this._groupBuilders.Count, _sortEnd, originalValues);                
            }
            else
            {
                MarkRandomizeEnd();
                _indices = randomizer.GenerateArray(orderSpecification, this._groupBuilders.Count, _randomizeEnd, originalValues);                
            }
        }

        public string SegmentId { get; internal set; }

        public bool IsFirstInBlock { get; internal set; }

        #region ISegmentBuilder Members

        internal IScreenBuilder ScreenBuilder { get; set; }

        public IGroupBuilder AddGroupBuilder(GroupContentType contentType, string displayHint)
        {
            // Assigning null pops one level off the container stack. When the stack ends up empty,
            // the override is cleared and the getter falls back to the group created below.
            CurrentParagraphBuilderContainer = null;
            var groupBuilder = _groupBuilderFactory.CreateGroupBuilder(contentType, displayHint, this);
            _groupBuilders.Add(groupBuilder);
            CurrentGroupBuilder = groupBuilder;
            return groupBuilder;
        }

        public IGroupBuilder CurrentGroupBuilder { get; private set; }

        public QuestionnaireItemOptions CumulativeItemOptions { get; set; }

        public IParagraphBuilderContainer CurrentParagraphBuilderContainer
        {
            get
            {
                // An explicitly set container takes priority. Otherwise the current group builder
                // acts as the container.
                return _paragraphBuilderContainer ?? CurrentGroupBuilder;
            }

            set
            {
                // null restores the previously pushed container, or clears it when nothing is
                // stacked. A different value pushes the old one, which may be null, and setting
                // the same instance again does nothing. Example: set A, set B, set null gives A,
                // and set null again gives null.
                if(value == null)
                {
                    _paragraphBuilderContainer = _paragraphBuilderContainerStack.Count > 0 ? _paragraphBuilderContainerStack.Pop() : null;
                }
                else if(!ReferenceEquals(value, _paragraphBuilderContainer))
                {
                    _paragraphBuilderContainerStack.Push(_paragraphBuilderContainer);
                    _paragraphBuilderContainer = value;
                }
            }
        }

        public Segment Build()
        {
            return new Segment
                       {
                           SegmentId = SegmentId,
                           RenderingDirective = Directive,
                           RenderingOptions = Options,
                           Groups = BuildGroups(),
                           ValidationError = ValidationError,
                           ValidationErrorText = ValidationErrorText,
                           CustomProperties = CustomProperties,
                           VariableName = VariableName,
                           ScriptId = ScriptId
                       };
        }

        public ValidationErrorCode ValidationError { get; set; }
        public string ValidationErrorText { get; set; }

        public IEnumerable<IGroupBuilder> GroupBuilders
        {
            get
            {
                if(_indices == null)
                {
                    return _groupBuilders;
                }
                else
                {
                    // Position i yields _groupBuilders[_indices[i]], so {2,0,1} yields groups 2, 0
                    // and 1. _indices needs at least as many entries as there are groups, or
                    // indexing throws. The sequence is lazy and reads _indices when it is
                    // enumerated.
                    return _groupBuilders.Select((t,i) => _groupBuilders[_indices[i]]);
                }
            }
        }

        public void AddCustomProperty(string propertyKey, string propertyValue)
        {
            // Keys are not checked for duplicates. Entries keep the order in which they were
            // added.
            _customProperties.Add(new KeyValuePair<string, string>(propertyKey, propertyValue));
        }

        public void RegisterInputItem()
        {
            // The flag only ever turns on; nothing here resets it.
            HaveInputItemsBeenRegistered = true;
        }

        public bool HaveInputItemsBeenRegistered { get; private set; }
        #endregion

        public void SetCurrentRenderingDirectivesContainer(IRenderingDirectivesContainer container)
        {
            _currentRenderingDirectivesContainer = container;
        }

        public IRenderingDirectivesContainer CurrentRenderingDirectivesContainer
        {
            // Falls back to the segment itself, so directives land on the segment until another
            // container is set, and setting null restores this.
            get { return _currentRenderingDirectivesContainer ?? this; }
        }

        public IEnumerable<ButtonDefinition> Buttons { get { return _buttons; } }

        public void AddButtons(IEnumerable<ButtonDefinition> buttons)
        {
            Ensure.ArgumentNotNull(buttons, "buttons");
            // Buttons are appended as given, duplicates included. ScreenBuilder later keeps only
            // the last button of each name.
            foreach(var button in buttons)
            {
                _buttons.Add(button);
            }
        }

        public IArgument Filter
        {
            get;
            set;
        }

        public IControlBlockHolder ControlledBy
        {
            get;
            set;
        }
        
        public int MatrixRepetitionNumber
        {
            get;set;
        }

        public void MarkRandomizeEnd()
        {
            if (_randomizeEnd == -1)
            {
                // Only the first call records the boundary, using the group count at that moment.
                _randomizeEnd = this._groupBuilders.Count;
            }
        }

        public void MarkSortEnd()
        {
            if (_sortEnd == -1)
            {
                _sortEnd = this._groupBuilders.Count;
            }
        }

        private IEnumerable<Group> BuildGroups()
        {
            // Built at once, in permuted order if display order was generated.
            return GroupBuilders.Select(builder => builder.Build()).ToList();
        }

        #region Implementation of IRenderingDirectivesContainer
        public string Directive { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Options { get; set; }
        #endregion

        public IEnumerable<int> GenerateDisplayOrder(IRandomizer randomizer)
        {
            // Each group's order is joined in the order groups were added, not in _indices order.
            // Cast throws when the sequence is read if a group builder does not implement
            // IDisplayOrderGenerator.
            return _groupBuilders.Cast<IDisplayOrderGenerator>().SelectMany(dog => dog.GenerateDisplayOrder(randomizer));
        }

        public string CurrentStyleId
        {
            get;
            set;
        }

        public QuestionnaireItemOptions CurrentQuestionOptions { get; set; }
        #region Implementation of IConstraintContainer

        public IEnumerable<IConstraintContainer> ConstraintContainers
        {
            get { return _constraintContainers; }
        }

        public void AddConstraint(IConstraintContainer constraintContainer, ConstraintName name, string value)
        {
            // The ConstraintName is stored by its name. A container is registered only once, but
            // the constraint is added on every call, so repeated calls add duplicates to that
            // container.
            var constraint = new Constraint { Name = name.ToString(), Value = value };
            if(!_constraintContainers.Contains(constraintContainer))
            {
                _constraintContainers.Add(constraintContainer);
            }
            constraintContainer.AddConstraint(constraint);
        }

        public Constraint FindConstraint(string containerId, ConstraintName name)
        {
            Constraint result = null;
            var constraintName = name.ToString();

            // A null containerId matches every container, and all comparisons ignore case. The
            // inner break only leaves the current container, so the last match in registration
            // order wins. The result is null when nothing matches.
            foreach(var container in _constraintContainers)
            {
                if(containerId == null || containerId.Equals(container.Id, StringComparison.OrdinalIgnoreCase))
                {
                    foreach(var constraint in container.Constraints)
                    {
                        if(constraint.Name.Equals(constraintName, StringComparison.OrdinalIgnoreCase))
                        {
                            result = constraint;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        public void TransferUnrenderedStartGroup()
        {
            _transferedStartGroup = true;
        }

        public bool UseTransferedStartGroup()
        {
            // finally clears the flag after it is read, so a true goes to one caller only.
            // Example: Transfer then Use gives true, and a second Use gives false.
            try
            {
                return _transferedStartGroup;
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

        public ICompoundBlock UseCurrentHeading()
        {
            // Like the start group flag, the heading is handed out once. A second call returns
            // null until another heading is registered.
            try
            {
                return _currentHeading;
            }
            finally
            {
                _currentHeading = null;
            }
        }

        public void AddVariableName(string variableName)
        {
            // Replaces any earlier name, so the last call wins. AddScriptId works the same way.
            _variableName = variableName;
        }

        public void AddScriptId(string ScriptId)
        {
            _scriptId = ScriptId;
        }
    }
    [Binding(typeof(ISegmentBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class SegmentBuilderFactory : ISegmentBuilderFactory
    {
        private readonly Func<SegmentBuilder> _factory;

        public SegmentBuilderFactory(Func<SegmentBuilder> factory)
        {
            Ensure.ArgumentNotNull(factory, "factory");
            _factory = factory;
        }

        #region ISegmentBuilderFactory Members

        public ISegmentBuilder CreateSegmentBuilder(string segmentId, bool isFirst, IScreenBuilder screenBuilder)
        {
            // Only screenBuilder is checked for null. segmentId is passed through unchecked.
            Ensure.ArgumentNotNull(screenBuilder, "screenBuilder");
            var segmentBuilder = _factory();
            segmentBuilder.SegmentId = segmentId;
            segmentBuilder.ScreenBuilder = screenBuilder;
            segmentBuilder.IsFirstInBlock = isFirst;
            return segmentBuilder;
        }

        #endregion
    }
}
