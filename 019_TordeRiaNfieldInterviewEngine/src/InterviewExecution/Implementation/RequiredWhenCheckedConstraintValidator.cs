/*
 * Validates a RequiredWhenChecked constraint, whose value is handed to AnswerValuePresent as the
 * condition; the container's answer is required only while that condition holds.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using Interfaces;
    using TordeRia.Nfield.InterviewEngine.Builders;

    [ConstraintValidatorDefinitionAttribute(ConstraintName.RequiredWhenChecked)]
    internal class RequiredWhenCheckedConstraintValidator : ConstraintValidatorBase
    {
        public RequiredWhenCheckedConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
            : base(currentAnswerHelper)
        {
        }

        public override bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var constraintValue = constraint.Value;

            // Failing needs both parts: when the condition value is absent the constraint passes
            // whatever the container holds, and the second check is skipped because &&
            // short-circuits.
            if (this.CurrentAnswerHelper.AnswerValuePresent(constraintValue, interviewData) && !this.CurrentAnswerHelper.IsRequiredAnswerPresent(container.Id, interviewData))
            {
                segment.ValidationError = ValidationErrorCode.ItemAnswerRequired;
                segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.ItemAnswerRequired).MessageFormat.Replace("{item}", container.Id);
                return false;
            }

            return true;
        }
    }
}
