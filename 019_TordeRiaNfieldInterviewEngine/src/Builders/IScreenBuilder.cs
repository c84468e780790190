/*
 * Collects everything that makes up one screen and builds the Screen from it. It tracks the
 * current style and question options, buttons, error messages and previous segments, and adds
 * segment builders, of which one is current. Constraints are added against a container and found
 * again by that container's Id and the constraint name. It also holds a start group that was not
 * rendered and a heading block for later use.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IScreenBuilder
    {
        string ScreenId { get; }
        string CurrentStyleId { get; set; }
        QuestionnaireItemOptions CurrentQuestionOptions { get; set; }

        IEnumerable<Segment> PreviousSegments { get; set; }

        IEnumerable<ButtonDefinition> Buttons { get; }

        void AddButtons(IEnumerable<ButtonDefinition> buttons);

        IEnumerable<ErrorMessageDefinition> ErrorMessages { get; set; }

        ISegmentBuilder CurrentSegmentBuilder { get; }
        ISegmentBuilder AddSegmentBuilder(string segmentId);
        Screen Build();

        IEnumerable<IConstraintContainer> ConstraintContainers { get; }
        /// <summary>
        /// Adds a named constraint with a string value to a container; FindConstraint looks it up
        /// again by the container's Id.
        /// </summary>
        void AddConstraint(IConstraintContainer constraintContainer, ConstraintName name, string value);
        Constraint FindConstraint(string containerId, ConstraintName name);

        void TransferUnrenderedStartGroup();
        /// <summary>
        /// Returns a bool, unlike TransferUnrenderedStartGroup, which returns nothing.
        /// </summary>
        bool UseTransferedStartGroup();

        void RegisterHeading(ICompoundBlock heading);
        ICompoundBlock UseCurrentHeading();
    }
}
