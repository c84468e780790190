/*
 * Checks answers against the input type named in the constraint. The constraint text is parsed
 * into a QuickCodeQuestionType. For Number and Line the container's answer must pass IsNumeric,
 * and every other type passes unchecked. A failing answer sets MustBeNumeric and the localized
 * text on the segment.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System.Text.RegularExpressions;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    /// <summary>
    /// This class validates a InputType constraint
    /// </summary>
    [ConstraintValidatorDefinition(ConstraintName.InputType)]
    internal class InputTypeConstraintValidator : IConstraintValidator
    {
        /// <summary>
        /// Accepts an optional leading minus or dot or a digit, then digits, any run of dots or
        /// commas, and digits: "-3", "12.5" and "1,5" match, while "abc" and "1 2" do not.
        /// </summary>
        private static readonly Regex NumberMatch = new Regex(@"^([-]|[.]|[-.]|[0-9])[0-9]*[.,]*[0-9]*$");

        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        public InputTypeConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
        {
            _currentAnswerHelper = currentAnswerHelper;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            // Enum.Parse is case-sensitive here and throws an ArgumentException for text that
            // names no member.
            var constraintValue = (QuickCodeQuestionType)System.Enum.Parse(typeof(QuickCodeQuestionType), constraint.Value);

            switch (constraintValue)
            {
                case QuickCodeQuestionType.Number:
                case QuickCodeQuestionType.Line:
                    var answer = _currentAnswerHelper.FindAnswerValue(container.Id, answers);

                    if (answer == null)
                        return ConstraintValidatorResult.Valid;

                    if (IsNumeric(answer))
                    {
                        return ConstraintValidatorResult.Valid;
                    }
                    else
                    {
                        segment.ValidationError = ValidationErrorCode.MustBeNumeric;
                        segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.MustBeNumeric).
                                MessageFormat.Replace("{answer}", answer);
                        return ConstraintValidatorResult.Invalid;
                    }
            }

            return ConstraintValidatorResult.Valid;
        }

        private static bool IsNumeric(string answer)
        {
            // A blank or whitespace-only answer counts as numeric; otherwise the trimmed text is
            // matched.
            if (answer.Trim().Length == 0)
                return true;
            return NumberMatch.IsMatch(answer.Trim());
        }
    }
}
