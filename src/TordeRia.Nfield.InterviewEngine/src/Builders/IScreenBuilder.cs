/*
 * Declares a builder for one screen. It adds and removes segment builders, tracks the current one,
 * and exposes previous segments, buttons, error messages and matrix settings. Build produces the
 * Screen.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IScreenBuilder
    {
        string ScreenId { get; }

        IEnumerable<Segment> PreviousSegments { get; set; }

        IEnumerable<ButtonDefinition> Buttons { get; }

        IEnumerable<ErrorMessage> ErrorMessages { get; }

        bool ContainsMatrix { get; set; }
        MatrixExtensions MatrixExtensions { get; set; }
        ISegmentBuilder CurrentSegmentBuilder { get; set; }

        void RemoveCurrentSegment();

        IEnumerable<ISegmentBuilder> AllSegmentBuilders { get; }

        ISegmentBuilder AddSegmentBuilder(string segmentId);

        Screen Build();
    }
}
