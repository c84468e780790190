/*
 * Makes a container's answer mandatory only when some answer carrying a given value exists. The
 * constraint value names that triggering answer value, and the answer helper decides both whether
 * the trigger is present and whether the required answer was given.
 */
using System.Collections.Generic;

using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    [ConstraintValidatorDefinition(ConstraintName.RequiredWhenChecked)]
    internal class RequiredWhenCheckedConstraintValidator : IConstraintValidator
    {
        private readonly ICurrentAnswerHelper _currentAnswerHelper;
        public RequiredWhenCheckedConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
        {
            _currentAnswerHelper = currentAnswerHelper;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            // The constraint value is matched against answer values, not against container or
            // answer ids.
            string checkedvalue = constraint.Value;
            // When the triggering value is absent the container is not checked at all, and the
            // result is Valid.
            if (_currentAnswerHelper.AnswerValuePresent(checkedvalue, answers))
            {
                if (!_currentAnswerHelper.IsRequiredAnswerPresent(container.Id, answers))
                {
                    segment.ValidationError = ValidationErrorCode.ItemNotAnswered;
                    // The message names the container id, the same text the Required validator
                    // uses for non-list containers.
                    segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.ItemAnswerRequired).MessageFormat
                                                                      .Replace("{item}", container.Id);
                    return ConstraintValidatorResult.Invalid;
                }
            }
            return ConstraintValidatorResult.Valid;
        }
    }
}
