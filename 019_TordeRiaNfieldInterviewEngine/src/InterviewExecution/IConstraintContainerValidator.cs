/*
 * Checks a container's constraints against interview data, with a segment builder and a
 * localization provider, and returns whether they pass.
 */
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IConstraintContainerValidator
    {
        bool ValidateConstraints(InterviewData interviewData, IConstraintContainer constraintContainer, ISegmentBuilder segmentBuilder, ILocalizationProvider localizationProvider);
    }
}
