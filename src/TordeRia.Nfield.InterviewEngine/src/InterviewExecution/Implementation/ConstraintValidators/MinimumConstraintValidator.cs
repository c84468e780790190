/*
 * Supplies the lower-bound rules for MinMaxConstraintValidatorBase. One rule sets a minimum number
 * of selected categories, relaxed when the single selection is exclusive, and the other sets a
 * minimum numeric value.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    /// <summary>
    /// This class validates a minimum constraint
    /// </summary>
    [ConstraintValidatorDefinition(ConstraintName.Minimum)]
    internal class MinimumConstraintValidator : MinMaxConstraintValidatorBase
    {
        public MinimumConstraintValidator(ICurrentAnswerHelper currentAnswerHelper) : base(currentAnswerHelper)
        {
        }

        protected override bool CategoriesPredicate(IEnumerable<Answer> answers, ISegmentBuilder segment, IConstraintContainer container, 
int answerCount, double minCategories)
        {
            // With a minimum of "2" and one selection, the check fails unless that selection
            // carries an Exclusive constraint set to true.
            return
                answerCount >= minCategories ||                                         // enough answers
                (answerCount == 1 && AnswerGivenIsExclusive(answers, segment, container));  // or exclusive answer (which will be deselected)
        }

        protected override void SetCategoriesError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider)
        {
            segment.ValidationError = ValidationErrorCode.TooFewAnswers;
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooFewAnswers).
                    MessageFormat.Replace("{minimum}", constraint.Value);
        }

        private bool AnswerGivenIsExclusive(IEnumerable<Answer> answers, ISegmentBuilder segment, IConstraintContainer container)
        {
            // Reached only when the count is 1, because of the short-circuit in
            // CategoriesPredicate; First throws if the helper returns no answers.
            var firstOrDefault = CurrentAnswerHelper.GetAnswers(container.Id, answers, true).First();
            // The selected answer's Value is the key used to find that category's Exclusive
            // constraint on the segment.
            var constraint = segment.FindConstraint(firstOrDefault.Value, ConstraintName.Exclusive);
            // A missing constraint, or one set to "false", means not exclusive; other text makes
            // bool.Parse throw.
            return constraint != null && bool.Parse(constraint.Value);
        }

        protected override bool NumericPredicate(double value, double constraintValue)
        {
            // Inclusive bound: against a minimum of 5, "5" passes and "4" fails with
            // LessThenMinimum.
            return constraintValue <= value;
        }

        protected override void SetNumericError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider, string answer)
        {
            segment.ValidationError = ValidationErrorCode.LessThenMinimum;
            segment.ValidationErrorText =
                localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.LessThanMinimum).MessageFormat.Replace(
                    "{answer}", answer).Replace("{minimum}", constraint.Value);
        }
    }
}
