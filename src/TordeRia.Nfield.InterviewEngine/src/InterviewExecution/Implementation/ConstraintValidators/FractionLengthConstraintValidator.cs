/*
 * Limits how many digits a numeric answer may have after its decimal point. It reuses the digit
 * counting of NumberOfDigitsConstraintValidatorBase and supplies only the mode flag and the error
 * text.
 */
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    /// <summary>
    /// This class validates a fraction length constraint
    /// </summary>
    [ConstraintValidatorDefinition(ConstraintName.FractionLength)]
    internal class FractionLengthConstraintValidator : NumberOfDigitsConstraintValidatorBase
    {
        /// <summary>
        /// True makes the base count only digits after the last dot, so with a limit of "2" the
        /// answer "3.145" has 3 such digits and fails.
        /// </summary>
        protected override bool ValidateOnlyFraction
        {
            get
            {
                return true;
            }
        }

        public FractionLengthConstraintValidator(ICurrentAnswerHelper currentAnswerHelper) : base(currentAnswerHelper)
        {
        }

        protected override void SetError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider, string errorValue)
        {
            segment.ValidationError = ValidationErrorCode.TooManyDigitsFraction;
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooManyDigitsFraction).
                    MessageFormat.Replace("{answer}", errorValue).Replace("{maximumDigits}", constraint.Value);
        }
    }
}
