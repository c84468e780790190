/*
 * Checks a Required constraint: any value other than "required" passes, category lists pass with
 * at least one answer, and other containers pass when the helper reports the required answer
 * present; each failure sets an error code and localized text on the segment.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using Interfaces;
    using TordeRia.Nfield.InterviewEngine.Builders;

    [ConstraintValidatorDefinitionAttribute(ConstraintName.Required)]
    internal class RequiredConstraintValidator : ConstraintValidatorBase
    {
        public RequiredConstraintValidator(Interfaces.ICurrentAnswerHelper currentAnswerHelper)
            : base(currentAnswerHelper)
        {
        }

        public override bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var constraintValue = constraint.Value;

            // The string comparison is ordinal and case-sensitive, so a value such as "Required"
            // also passes here.
            if (constraintValue != "required")
            {
                return true;
            }

            // required specifically for categorical (multi) lists
            if (container.ContainerType == ConstraintContainerType.CategoryList)
            {
                // anything yields valid constraint condition for categorical lists
                if (this.CurrentAnswerHelper.AnswerCount(container.Id, interviewData, true) > 0)
                {
                    return true;
                }

                // answer required
                segment.ValidationError = ValidationErrorCode.AnswerRequired;
                // The category-list message format is used unchanged, with no {item} substitution.
                segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.AnswerRequired).MessageFormat;
                return false;
            }

            if (this.CurrentAnswerHelper.IsRequiredAnswerPresent(container.Id, interviewData))
            {
                return true;
            }

            // answer required to item
            segment.ValidationError = ValidationErrorCode.ItemAnswerRequired;
            // Every {item} is replaced by the container id, so a format "Please answer {item}"
            // with id "Q5" becomes "Please answer Q5".
            segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.ItemAnswerRequired).MessageFormat.Replace("{item}", container.Id);
            return false;
        }
    }
}
