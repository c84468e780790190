/*
 * Handles a button answer inside a container, such as a "don't know" style button. If the button's
 * answer is the container's only answer, checking stops as valid. If the button is combined with
 * other answers, the segment gets an error naming the button's label. The constraint value carries
 * the button value and label separated by ';'.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    [ConstraintValidatorDefinition(ConstraintName.UserButton)]
    internal class UserButtonConstraintValidator : IConstraintValidator
    {
        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        public UserButtonConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
        {
            _currentAnswerHelper = currentAnswerHelper;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            // Index 0 is the button value to match; index 1 is the label and is read only when the
            // error is built.
            var valueAndText = constraint.Value.Split(';');

            // The split above runs before this check, so constraint.Value is read even when
            // answers is null.
            if (answers == null)
            {
                return ConstraintValidatorResult.Valid;
            }

            // An answer counts as the button when its value equals the button value and its
            // AnswerId contains "-button" (any case) after the first character, since IndexOf must
            // be greater than 0.
            var buttonUsed = answers.FilterForContainer(container.Id).Any(a => a.Value == valueAndText[0] && a.AnswerId.IndexOf("-button", StringComparison.OrdinalIgnoreCase) > 0);
            if (!buttonUsed)
            {
                return ConstraintValidatorResult.Valid;
            }

            // Example: a button answer plus one ticked category gives a count of 2, which leads to
            // the DoNotUseButtonWithOtherAnswer error.
            var answCount = _currentAnswerHelper.AnswerCount(container.Id, answers, false);
            if (answCount == 1)
            {
                // when clicked on the button, no more checking is required
                return ConstraintValidatorResult.ValidStopChecking;
            }
            
            segment.ValidationError = ValidationErrorCode.DoNotUseButtonWithOtherAnswer;
            segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.DoNotUseButtonWithOtherAnswer).MessageFormat
                .Replace("{item}", valueAndText[1]);
            return ConstraintValidatorResult.Invalid;
        }
    }
}
