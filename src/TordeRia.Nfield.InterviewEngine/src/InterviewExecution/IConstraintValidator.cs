/*
 * Checks answers against a single Constraint, with its container, segment builder and localization
 * provider available, and returns a ConstraintValidatorResult.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Builders;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IConstraintValidator
    {
        ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider);
    }
}
