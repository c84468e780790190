/*
 * Checks that a category carrying an Exclusive constraint is the only answer selected in its
 * container. Validate reads the constraint's boolean and takes the container's answer id through
 * the current-answer helper. It strips that id to its category part and counts how many answers
 * the category holds. On failure it writes an error code and localized text onto the segment and
 * returns Invalid.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    /// <summary>
    /// This class validates a Exlusive constraint
    /// </summary>
    [ConstraintValidatorDefinition(ConstraintName.Exclusive)]
    internal class ExclusiveConstraintValidator : IConstraintValidator
    {
        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        public ExclusiveConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
        {
            _currentAnswerHelper = currentAnswerHelper;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            // bool.Parse accepts only "true" or "false" in any letter case and throws on other
            // text; a false setting switches the check off.
            var givenValue = bool.Parse(constraint.Value);
            if (!givenValue)
                return ConstraintValidatorResult.Valid;

            var firstSelectedValue = _currentAnswerHelper.AnswerValueId(container.Id, answers);
            if (firstSelectedValue == null)
                return ConstraintValidatorResult.Valid;

            // Only the text before the first hyphen names the category, so an id of "7-2" is
            // counted as "7".
            var categoryId = firstSelectedValue.Split(new[] {'-'})[0];
            var count = _currentAnswerHelper.AnswerCount(categoryId, answers, true);
            // Any count other than 1, including 0, falls through to the error.
            if (count == 1)
                return ConstraintValidatorResult.Valid;

            segment.ValidationError = ValidationErrorCode.ExclusiveCategory;
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.ExclusiveCategory).
                    MessageFormat.Replace("{category}", container.Id);
            return ConstraintValidatorResult.Invalid;
        }
    }
}
