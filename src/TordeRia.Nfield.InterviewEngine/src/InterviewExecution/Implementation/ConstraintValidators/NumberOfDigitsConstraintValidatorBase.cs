/*
 * Counts digits in the container's answer and fails when they exceed the integer limit in the
 * constraint. Subclasses choose through ValidateOnlyFraction whether digits before the first dot
 * or after the last dot are counted. They also write their own error onto the segment.
 */
using TordeRia.Nfield.InterviewEngine.Builders;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    internal abstract class NumberOfDigitsConstraintValidatorBase : IConstraintValidator
    {
        protected abstract void SetError(ISegmentBuilder segment, Constraint constraint, ILocalizationProvider localizationProvider, string errorValue);

        protected abstract bool ValidateOnlyFraction { get; }

        protected ICurrentAnswerHelper CurrentAnswerHelper { get; private set; }

        protected NumberOfDigitsConstraintValidatorBase(ICurrentAnswerHelper currentAnswerHelper)
        {
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");
            CurrentAnswerHelper = currentAnswerHelper;
        }

        /// <summary>
        /// Characters other than digits and dots are skipped, so signs and commas don't count.
        /// </summary>
        private static int CountDecimals(string value, bool afterDot)
        {
            int i, decimals;
            var foundDot = false;
            for (i = decimals = 0; i < value.Length; i++)
            {
                if (char.IsDigit(value[i]))
                {
                    decimals++;

                }
                else if (value[i] == '.')
                {
                    // In whole-part mode counting stops at the first dot: "-1,234.56" gives 4.
                    if (!afterDot) break;
                    // In fraction mode each dot restarts the count, so only digits after the last
                    // dot remain: "1.2.34" gives 2.
                    decimals = 0;
                    foundDot = true;
                }
            }
            // An answer with no dot has no fraction digits, so "123" gives 0 in fraction mode.
            if (afterDot && !foundDot)
                decimals = 0;
            return decimals;
        }

        private string ValidateDecimals(IEnumerable<Answer> answers, bool afterDot, int max, string id)
        {
            var answer = CurrentAnswerHelper.FindAnswerValue(id, answers);

            // Returns the offending answer so it can go into the message; null means pass,
            // including when there is no answer.
            if (answer != null && CountDecimals(answer, afterDot) > max)
                return answer;

            return null;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var maximumDigits = int.Parse(constraint.Value, CultureInfo.InvariantCulture);
            var errorValue = ValidateDecimals(answers, ValidateOnlyFraction, maximumDigits, container.Id);
            if (errorValue == null)
                return ConstraintValidatorResult.Valid;

            SetError(segment, constraint, localizationProvider, errorValue);

            return ConstraintValidatorResult.Invalid;
        }
    }
}
