/*
 * Checks a set of answers against the constraints of an IConstraintContainer, with a segment
 * builder and a localization provider, and returns a ConstraintValidatorResult.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Builders;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IConstraintContainerValidator
    {
         ConstraintValidatorResult ValidateConstraints(IEnumerable<Answer> answers, IConstraintContainer constraintContainer, ISegmentBuilder segmentBuilder, ILocalizationProvider localizationProvider);
    }
}
