/*
 * Checks an answer against a number-of-decimals constraint by delegating to the base class's
 * ValidateDecimals. On failure it records an error code and a localized message on the segment.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;

    using TordeRia.Nfield.InterviewEngine.Builders;
    using TordeRia.Nfield.Rendering.Constraints;

    [ConstraintValidatorDefinition(ConstraintName.NumberOfDecimals)]
    internal class NumberOfDecimalsConstraintValidator : ConstraintValidatorBase
    {
        public NumberOfDecimalsConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
            : base(currentAnswerHelper)
        { }

        public override bool Validate(
            InterviewData interviewData,
            ISegmentBuilder segment,
            Constraint constraint,
            IConstraintContainer container,
            ILocalizationProvider localizationProvider)
        {
            // A null result means the answer passes; any other result is the answer text that goes
            // into the error message.
            var answer = ValidateDecimals(interviewData, segment, false, constraint, container.Id);
            if (answer == null)
            {
                return true;
            }

            segment.ValidationError = ValidationErrorCode.NumberOfDecimals;
            // The template's {answer} and {maximum} placeholders are filled with the returned
            // answer text and the constraint's value.
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooManyDigitsInIntegerPart).
                    MessageFormat.Replace("{answer}", answer).Replace("{maximum}", constraint.Value);
            return false;
        }
    }
}
