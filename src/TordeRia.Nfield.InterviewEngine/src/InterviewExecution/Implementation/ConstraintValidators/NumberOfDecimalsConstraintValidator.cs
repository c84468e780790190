/*
 * Supplies the error reporting for a digit-count validator registered under the NumberOfDecimals
 * constraint name, while the digit counting is done in NumberOfDigitsConstraintValidatorBase.
 */
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    [ConstraintValidatorDefinition(ConstraintName.NumberOfDecimals)]
    internal class NumberOfDecimalsConstraintValidator : NumberOfDigitsConstraintValidatorBase
    {
        public NumberOfDecimalsConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
            : base(currentAnswerHelper)
        {
        }

        /// <summary>
        /// Fills the segment's error code and localized message, putting the rejected value in
        /// place of {answer} and the constraint's own value in place of {maximum}.
        /// </summary>
        protected override void SetError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider, string errorValue)
        {
            segment.ValidationError = ValidationErrorCode.TooManyDigitsInIntegerPart;
            segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooManyDigitsInIntegerPart).MessageFormat
                                                              .Replace("{answer}", errorValue)
                                                              .Replace("{maximum}", constraint.Value);
        }

        /// <summary>
        /// This flag is handed to the base class as false, and the base class decides what it
        /// changes in the digit check.
        /// </summary>
        protected override bool ValidateOnlyFraction => false;
    }
}
