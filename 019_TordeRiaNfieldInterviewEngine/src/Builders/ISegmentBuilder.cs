/*
 * Builds one Segment of a screen from group builders with a randomizer. It tracks the current
 * group, the current paragraph container and the current rendering directives container, the
 * accumulated item options, and a validation error code and text.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface ISegmentBuilder
    {
        string SegmentId { get; }
        IGroupBuilder AddGroupBuilder(GroupContentType contentType, string displayHint);
        IGroupBuilder CurrentGroupBuilder { get; }

        QuestionnaireItemOptions CumulativeItemOptions { get; set; }
        IParagraphBuilderContainer CurrentParagraphBuilderContainer { get; set; }
        Segment Build(IRandomizer randomizer);
        ValidationErrorCode ValidationError { get; set; }
        string ValidationErrorText { get; set; }

        IEnumerable<IGroupBuilder> GroupBuilders { get; }

        /// <summary>
        /// Together with HaveInputItemsBeenRegistered, lets callers record input items and later
        /// ask whether any were added to the segment.
        /// </summary>
        void RegisterInputItem();

        bool HaveInputItemsBeenRegistered { get; }

        void SetCurrentRenderingDirectivesContainer(IRenderingDirectivesContainer container);
        IRenderingDirectivesContainer CurrentRenderingDirectivesContainer { get; }

    }
}
