/*
 * Validates one constraint of a container against interview data, given the segment builder and
 * localization provider, and returns the result as a Boolean.
 */
using System;
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IConstraintValidator
    {
        Boolean Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container,
                         ILocalizationProvider localizationProvider);
    }
}
