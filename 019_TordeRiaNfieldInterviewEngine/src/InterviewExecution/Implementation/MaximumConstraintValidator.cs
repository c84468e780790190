/*
 * Enforces a maximum constraint. For a category list, the number of answers counted by the helper
 * must not exceed the maximum; otherwise the container's numeric answer must not exceed it. On
 * failure it writes an error code and a localized message with its placeholders filled onto the
 * segment and returns false.
 */
#region

using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Builders;

#endregion

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ConstraintValidatorDefinition(ConstraintName.Maximum)]
    internal class MaximumConstraintValidator : ConstraintValidatorBase
    {
        public MaximumConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
            : base(currentAnswerHelper)
        {}

        private bool ValidateCategories(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint,
            ILocalizationProvider localizationProvider)
        {
            // The constraint text is parsed with invariant number rules, so "1,000.5" is accepted;
            // unparsable text throws FormatException.
            var maximum = double.Parse(constraint.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
            // Equal to the maximum passes: with a maximum of 3, three answers pass and four fail.
            if (CurrentAnswerHelper.AnswerCount(null, interviewData, true) <= maximum)
                return true;
            segment.ValidationError = ValidationErrorCode.CategoriesAboveMaximum;
            // "{maximum}" is replaced with the constraint text as written, not with the parsed
            // number.
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooManyAnswers).MessageFormat
                    .Replace("{maximum}", constraint.Value);
            return false;
        }

        private bool ValidateValue(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint,
            IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var maximum = double.Parse(constraint.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
            var stringAnswer = CurrentAnswerHelper.FindAnswerValue(container.Id, interviewData);
            double answer;
            // A missing or non-numeric answer passes here; with a maximum of "10", "12.5" fails
            // and "abc" passes.
            if (stringAnswer != null && double.TryParse(stringAnswer, NumberStyles.Number, CultureInfo.InvariantCulture, out answer) && answer > maximum)
            {
                segment.ValidationError = ValidationErrorCode.ValueAboveMaximum;
                segment.ValidationErrorText =
                    localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.MoreThanMaximum).MessageFormat
                        .Replace("{answer}", stringAnswer)
                        .Replace("{maximum}", constraint.Value);
                return false;
            }
            return true;
        }

        public override bool Validate(InterviewData interviewData, ISegmentBuilder segment,
            Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            // No answers at all always passes this constraint.
            if (AnswerCount(interviewData) == 0)
                return true;
            if (container.ContainerType == ConstraintContainerType.CategoryList)
                return ValidateCategories(interviewData, segment, constraint, localizationProvider);
            return ValidateValue(interviewData, segment, constraint, container, localizationProvider);
        }
    }
}
