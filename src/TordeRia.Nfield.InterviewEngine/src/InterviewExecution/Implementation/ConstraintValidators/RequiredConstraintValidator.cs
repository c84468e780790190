/*
 * Enforces the Required constraint with two rules. For category lists, at least one answer counted
 * by the answer helper must exist. For other containers, the helper's IsRequiredAnswerPresent
 * check must succeed. Each rule sets its own error code and localized message on the segment when
 * it fails.
 */
using System.Collections.Generic;

using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    [ConstraintValidatorDefinition(ConstraintName.Required)]
    internal class RequiredConstraintValidator : IConstraintValidator
    {
        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        public RequiredConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
        {
            _currentAnswerHelper = currentAnswerHelper;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            // The comparison is exact and case-sensitive, so any other value, including
            // "Required", leaves the constraint without effect.
            if (constraint.Value != "required")
                return ConstraintValidatorResult.Valid;

            if (container.ContainerType == ConstraintContainerType.CategoryList)
            {
                // The true flag is passed only here; the Range and UserButton validators call
                // AnswerCount with false.
                if (_currentAnswerHelper.AnswerCount(container.Id, answers, true) > 0)
                {
                    return ConstraintValidatorResult.Valid;
                }

                segment.ValidationError = ValidationErrorCode.AnswerRequired;
                segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.AnswerRequired).MessageFormat;
                return ConstraintValidatorResult.Invalid;
            }

            if (_currentAnswerHelper.IsRequiredAnswerPresent(container.Id, answers))
            {
                return ConstraintValidatorResult.Valid;
            }

            // Non-list containers report ItemNotAnswered with the container id in place of {item},
            // not the generic AnswerRequired message.
            segment.ValidationError = ValidationErrorCode.ItemNotAnswered;
            segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.ItemAnswerRequired).MessageFormat
                                                              .Replace("{item}", container.Id);
            return ConstraintValidatorResult.Invalid;
        }
    }
}
