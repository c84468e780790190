/*
 * Supplies the upper-bound rules for MinMaxConstraintValidatorBase: a cap on how many categories
 * are selected and a cap on a numeric answer, each with its own error code and localized message.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    [ConstraintValidatorDefinition(ConstraintName.Maximum)]
    internal class MaximumConstraintValidator : MinMaxConstraintValidatorBase
    {
        public MaximumConstraintValidator(ICurrentAnswerHelper currentAnswerHelper) : base(currentAnswerHelper)
        {
        }

        protected override bool CategoriesPredicate(IEnumerable<Answer> answers, ISegmentBuilder segment, IConstraintContainer container, int answerCount, double value)
        {
            // Equal counts pass: with a maximum of "3", three selections are valid and four fail.
            return answerCount <= value;
        }

        protected override void SetCategoriesError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider)
        {
            segment.ValidationError = ValidationErrorCode.TooManyAnswers;
            // This message gets only the maximum, not the answers.
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooManyAnswers).
                    MessageFormat.Replace("{maximum}", constraint.Value);
        }

        protected override void SetNumericError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider, string answer)
        {
            segment.ValidationError = ValidationErrorCode.MoreThenMaximum;
            // Here the message carries both the answer text and the maximum.
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.MoreThanMaximum).MessageFormat.Replace(
                    "{answer}", answer).Replace("{maximum}", constraint.Value);
        }

        protected override bool NumericPredicate(double value, double constraintValue)
        {
            // Inclusive as well: against a maximum of 10, "10" passes and "10.5" fails.
            return value <= constraintValue;
        }
    }
}
