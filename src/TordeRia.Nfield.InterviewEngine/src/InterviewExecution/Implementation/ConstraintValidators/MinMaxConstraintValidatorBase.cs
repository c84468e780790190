/*
 * Shared flow for minimum and maximum constraints. Validate passes containers with no answers. It
 * sends category lists to ValidateCategories, which compares the number of selected categories to
 * the limit, and every other container to ValidateValue, which compares the parsed numeric answer.
 * Subclasses supply the two comparisons and the two error writers. The base decides which pair to
 * call and returns Invalid once the error writer has filled in the segment.
 */
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;


namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    internal abstract class MinMaxConstraintValidatorBase : IConstraintValidator
    {
        /// <summary>
        /// Receives the answers, segment and container as well as the count, so a subclass can look
        /// past the bare count, as the minimum rule does for exclusive answers.
        /// </summary>
        protected abstract bool CategoriesPredicate(IEnumerable<Answer> answers, ISegmentBuilder segment, IConstraintContainer container, int answerCount, double value);

        protected abstract void SetCategoriesError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider);

        protected abstract void SetNumericError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider, string answer);

        protected abstract bool NumericPredicate(double value, double constraintValue);

        protected ICurrentAnswerHelper CurrentAnswerHelper { get; private set; }

        protected MinMaxConstraintValidatorBase(ICurrentAnswerHelper currentAnswerHelper)
        {
            CurrentAnswerHelper = currentAnswerHelper;
        }

        protected ConstraintValidatorResult ValidateCategories(IEnumerable<Answer> answers, ISegmentBuilder segment,
                                                               Constraint constraint,
                                                               IConstraintContainer container,
                                                               ILocalizationProvider localizationProvider)
        {
            // Counted with the helper's flag set to true, unlike the false count Validate uses to
            // decide whether anything was answered.
            var answerCount = CurrentAnswerHelper.AnswerCount(container.Id, answers, true);
            if (CategoriesPredicate(answers, segment, container, answerCount, ConstraintValue(constraint)))
                return ConstraintValidatorResult.Valid;
            SetCategoriesError(segment, constraint, localizationProvider);
            return ConstraintValidatorResult.Invalid;
        }

        private static double ConstraintValue(Constraint constraint)
        {
            // NumberStyles.Number with the invariant culture takes a dot as decimal point and
            // commas as group separators, so "1,000.5" reads as 1000.5; other text throws a
            // FormatException.
            var constraintValue = double.Parse(constraint.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
            return constraintValue;
        }

        private ConstraintValidatorResult ValidateValue(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var answer = CurrentAnswerHelper.FindAnswerValue(container.Id, answers);
            if (answer == null)
                return ConstraintValidatorResult.Valid;

            double valueInAnswer;
            // An answer that doesn't parse as a number passes this rule rather than failing it.
            if (!double.TryParse(answer, NumberStyles.Number, CultureInfo.InvariantCulture, out valueInAnswer))
                return ConstraintValidatorResult.Valid;

            if (NumericPredicate(valueInAnswer, ConstraintValue(constraint)))
                return ConstraintValidatorResult.Valid;

            SetNumericError(segment, constraint, localizationProvider, answer);
            return ConstraintValidatorResult.Invalid;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint,
                                                  IConstraintContainer container,
                                                  ILocalizationProvider localizationProvider)
        {
            // validate only if the user actually answered the question
            if (CurrentAnswerHelper.AnswerCount(container.Id, answers, false) == 0)
                return ConstraintValidatorResult.Valid;
            // Only CategoryList containers are judged by count; all other container types go to
            // the numeric check.
            if (container.ContainerType != ConstraintContainerType.CategoryList)
                return ValidateValue(answers, segment, constraint, container, localizationProvider);
            return ValidateCategories(answers, segment, constraint, container, localizationProvider);
        }
    }
}
