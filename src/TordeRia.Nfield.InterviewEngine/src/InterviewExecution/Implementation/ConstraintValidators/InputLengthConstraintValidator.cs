/*
 * Rejects a text answer whose trimmed length exceeds the character count given in the constraint,
 * writing the AnswerTooLong code and localized message to the segment.
 */
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    /// <summary>
    /// This class validates a inputlength constraint
    /// </summary>
    [ConstraintValidatorDefinition(ConstraintName.InputLength)]
    internal class InputLengthConstraintValidator : IConstraintValidator
    {
        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        public InputLengthConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
        {
            _currentAnswerHelper = currentAnswerHelper;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers,
                                                  ISegmentBuilder segment,
                                                  Constraint constraint,
                                                  IConstraintContainer container,
                                                  ILocalizationProvider localizationProvider)
        {
            var answer = _currentAnswerHelper.FindAnswerValue(container.Id, answers);
            // A container with no answer value passes; length is only judged on text that was
            // given.
            if (answer == null)
                return ConstraintValidatorResult.Valid;

            // The limit is parsed with the invariant culture; text that isn't an integer throws a
            // FormatException.
            var numberOfCharacters = int.Parse(constraint.Value, CultureInfo.InvariantCulture);
            // Surrounding whitespace is not counted: with a limit of "5", "  abcde  " trims to 5
            // characters and passes, while "abcdef" has 6 and fails.
            if (answer.Trim().Length <= numberOfCharacters)
                return ConstraintValidatorResult.Valid;

            segment.ValidationError = ValidationErrorCode.AnswerTooLong;
            // The message shows the answer as entered, untrimmed, together with the limit.
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.AnswerTooLong).
                    MessageFormat.Replace("{answer}", answer).Replace("{numberOfCharacters}", constraint.Value);
            return ConstraintValidatorResult.Invalid;
        }
    }
}
