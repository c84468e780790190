/*
 * Declares the builder for one segment of a screen, which collects groups, paragraph containers,
 * constraints, buttons and headings. It holds a current group, paragraph container,
 * rendering-directives container, style id and question options. Build produces the Segment. It
 * also carries a filter argument, a controlling block holder, a matrix repetition number and
 * display-order generation for its groups.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ISegmentBuilder : ICustomPropertiesContainer, IVariableNameContainer, IIdContainer
    {
        string SegmentId { get; }

        bool IsFirstInBlock { get; }

        IGroupBuilder AddGroupBuilder(GroupContentType contentType, string displayHint);

        IGroupBuilder CurrentGroupBuilder { get; }

        QuestionnaireItemOptions CumulativeItemOptions { get; set; }

        IParagraphBuilderContainer CurrentParagraphBuilderContainer { get; set; }

        Segment Build();

        ValidationErrorCode ValidationError { get; set; }

        string ValidationErrorText { get; set; }

        IEnumerable<IGroupBuilder> GroupBuilders { get; }

        /// <summary>
        /// RegisterInputItem takes no arguments and returns nothing; HaveInputItemsBeenRegistered
        /// is the only way to read it back.
        /// </summary>
        void RegisterInputItem();
        bool HaveInputItemsBeenRegistered { get; }

        /// <summary>
        /// The current rendering-directives container is set through this method, while the
        /// matching property is read-only.
        /// </summary>
        void SetCurrentRenderingDirectivesContainer(IRenderingDirectivesContainer container);
        IRenderingDirectivesContainer CurrentRenderingDirectivesContainer { get; }

        string CurrentStyleId { get; set; }

        QuestionnaireItemOptions CurrentQuestionOptions { get; set; }

        /// <summary>
        /// Adds a named constraint with a string value to a given container. FindConstraint later
        /// looks it up by the container id and the constraint name.
        /// </summary>
        void AddConstraint(IConstraintContainer constraintContainer, ConstraintName name, string value);
        IEnumerable<IConstraintContainer> ConstraintContainers { get; }
        Constraint FindConstraint(string containerId, ConstraintName name);
        
        /// <summary>
        /// Transfer and use form a pair; UseTransferedStartGroup returns a bool reporting the
        /// outcome.
        /// </summary>
        void TransferUnrenderedStartGroup();

        bool UseTransferedStartGroup();

        /// <summary>
        /// RegisterHeading stores a compound block, and UseCurrentHeading hands a compound block
        /// back.
        /// </summary>
        void RegisterHeading(ICompoundBlock heading);
        ICompoundBlock UseCurrentHeading();

        IEnumerable<ButtonDefinition> Buttons { get; }
        void AddButtons(IEnumerable<ButtonDefinition> buttons);

        IArgument Filter { get; set; }

        IControlBlockHolder ControlledBy { get; set; }

        int MatrixRepetitionNumber { get; set; }

        /// <summary>
        /// Besides the order specification and randomizer, this takes the original integer values
        /// the display order is generated from.
        /// </summary>
        void GenerateDisplayOrderForGroups(IOrderedBlock orderSpecification, IRandomizer randomizer, IEnumerable<int> originalValues);

        /// <summary>
        /// These two end markers take no arguments and return nothing.
        /// </summary>
        void MarkRandomizeEnd();

        void MarkSortEnd();
    }
}
