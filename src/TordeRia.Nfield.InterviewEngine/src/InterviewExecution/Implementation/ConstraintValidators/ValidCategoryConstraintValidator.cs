/*
 * Rejects answers that do not map to a proper category of a category list. Answers whose ids end
 * in "-m" are skipped. Each remaining answer is resolved to a category either from its "-open"
 * answer id or from its value. The answer then has to match that category's open or exclusive
 * rules. One invalid answer makes the whole container invalid, with the generic InvalidCategory
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    [ConstraintValidatorDefinition(ConstraintName.ValidCategory)]
    internal class ValidCategoryConstraintValidator : IConstraintValidator
    {
        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            if (answers == null)
                return ConstraintValidatorResult.Valid;

            // The "-m" suffix test is case-sensitive, unlike the "-open" test below.
            var containerAnswers = answers.FilterForContainer(container.Id).Where(a => !a.AnswerId.EndsWith("-m", StringComparison.Ordinal));

            if (containerAnswers.Any(a => !IsValidAnswer(container, a)))
            {
                segment.ValidationError = ValidationErrorCode.InvalidCode;
                var validationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.InvalidCategory).MessageFormat;
                segment.ValidationErrorText = validationErrorText;

                return ConstraintValidatorResult.Invalid;
            }

            return ConstraintValidatorResult.Valid;
        }

        /// <summary>
        /// True for answer ids ending in "-open" in any letter case.
        /// </summary>
        private static bool IsOpen(Answer answer)
        {
            return answer.AnswerId.EndsWith("-open", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Expects the container to be an ICategoryListBuilder; the cast throws
        /// InvalidCastException for any other container type.
        /// </summary>
        private static bool IsValidAnswer(IConstraintContainer container, Answer answer)
        {
            var open = IsOpen(answer);
            // Example: open answer "q1-3-open" looks up category "q1-3", while a plain answer
            // looks up the category named by its value.
            var categoryId = open ? answer.AnswerId.Replace("-open", string.Empty) : answer.Value;
            var categoryBuilder = (ICategoryListBuilder)container;
            // Searches every group and takes the first category whose id matches, ignoring case.
            var category = categoryBuilder.CategoryGroups.SelectMany(g => g.Categories).FirstOrDefault(b => string.Compare(b.CategoryId, categoryId, StringComparison.OrdinalIgnoreCase) == 0);

            if (category == null)
            {
                return false;
            }

            if (open)
            {
                // An open-text answer is valid only if its category allows open text.
                return category.IsOpen;
            }

            // The Exclusive constraint value goes through bool.Parse, which throws on text other
            // than "true" or "false". An exclusive category requires the AnswerId to equal its
            // SegmentId(), and a non-exclusive one requires the value to equal the AnswerId.
            var exclusive = category.Constraints.FirstOrDefault(c => c.Name == ConstraintName.Exclusive.ToString());
            return (exclusive != null && bool.Parse(exclusive.Value))
                ? answer.SegmentId() == answer.AnswerId
                : answer.Value == answer.AnswerId;
        }
    }
}
