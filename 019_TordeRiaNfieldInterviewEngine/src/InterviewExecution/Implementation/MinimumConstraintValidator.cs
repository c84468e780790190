/*
 * Enforces a minimum constraint. For a category list, the number of answers counted by the helper
 * must reach the minimum, unless a single answer is marked mandatory; otherwise the container's
 * numeric answer must not fall below the minimum. On failure it writes an error code and a
 * localized message with its placeholders filled onto the segment and returns false.
 */
#region

using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Builders;

#endregion

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ConstraintValidatorDefinition(ConstraintName.Minimum)]
    internal class MinimumConstraintValidator : ConstraintValidatorBase
    {
        public MinimumConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
            : base(currentAnswerHelper)
        { }

        private bool ValidateCategories(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint,
            ILocalizationProvider localizationProvider)
        {
            // Parsed with invariant number rules; unparsable constraint text throws
            // FormatException.
            var minimum = double.Parse(constraint.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
            var answerCount = CurrentAnswerHelper.AnswerCount(null, interviewData, true);
            if (answerCount >= minimum)
                return true;
            // With exactly one answer, that answer's value is looked up on the screen for a
            // Mandatory constraint. If that constraint is "true", the single answer is accepted
            // below the minimum: a minimum of 2 with one such answer passes.
            if (answerCount == 1)
            {
                // Takes the first answer in the collection as the single counted one.
                var enumerator = interviewData.Answers.GetEnumerator();
                enumerator.MoveNext();
                var constraint1 = segment.CurrentGroupBuilder.ScreenBuilder.FindConstraint(enumerator.Current.Value, ConstraintName.Mandatory);
                // Boolean.Parse accepts "true" or "false" in any case and throws on other text.
                if (constraint1 != null && Boolean.Parse(constraint1.Value))
                    return true;
            }
            segment.ValidationError = ValidationErrorCode.CategoriesBelowMinimum;
            // "{minimum}" is replaced with the constraint text as written.
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooFewAnswers).MessageFormat
                    .Replace("{minimum}", constraint.Value);
            return false;
        }

        private bool ValidateValue(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint,
            IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var minimum = double.Parse(constraint.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
            var stringAnswer = CurrentAnswerHelper.FindAnswerValue(container.Id, interviewData);
            double answer;
            // Equal to the minimum passes: with a minimum of "5", "5" passes, "4.9" fails, and a
            // missing or non-numeric answer passes.
            if (stringAnswer != null && double.TryParse(stringAnswer, NumberStyles.Number, CultureInfo.InvariantCulture, out answer) && answer < minimum)
            {
                segment.ValidationError = ValidationErrorCode.ValueBelowMinimum;
                segment.ValidationErrorText =
                    localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.LessThanMinimum).MessageFormat
                        .Replace("{answer}", stringAnswer)
                        .Replace("{minimum}", constraint.Value);
                return false;
            }
            return true;
        }

        public override bool Validate(InterviewData interviewData, ISegmentBuilder segment,
            Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            // No answers at all always passes, so an empty answer is never reported as below the
            // minimum.
            if (AnswerCount(interviewData) == 0)
                return true;
            if (container.ContainerType == ConstraintContainerType.CategoryList)
                return ValidateCategories(interviewData, segment, constraint, localizationProvider);
            return ValidateValue(interviewData, segment, constraint, container, localizationProvider);
        }
    }
}
