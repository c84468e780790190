/*
 * Rejects a user button answer given together with other answers. The constraint value holds
 * "value;text", and a clash sets a localized error naming the text.
 */
using System;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Expression;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ConstraintValidatorDefinition(ConstraintName.UserButton)]
    internal class UserButtonConstraintValidator : ConstraintValidatorBase
    {
        public UserButtonConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
            : base(currentAnswerHelper)
        {
        }

        public override bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var valueAndText = constraint.Value.Split(';');
            // IndexOf > 0 counts only ids containing "-button" after their first character. With
            // no such answer carrying the button value, the constraint passes.
            if (!interviewData.Answers.Any(a => a.Value == valueAndText[0] && a.AnswerId.IndexOf("-button",StringComparison.OrdinalIgnoreCase) > 0))
            {
                return true;
            }
            // A button answer on its own yields false without setting any validation error on the
            // segment.
            if (interviewData.Answers.Count() == 1)
            {
                return false;
            }
            segment.ValidationError = ValidationErrorCode.UserButtonError;
            // The "{item}" placeholder is filled with the text after ';', so the constraint value
            // must contain a ';'.
            segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.DoNotUseButtonWithOtherAnswer).MessageFormat
                                                              .Replace("{item}", valueAndText[1]);

            return false;
        }
    }
}
