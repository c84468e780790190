/*
 * Base for constraint validators. Subclasses implement Validate and share helpers for counting
 * answers, checking that text has a numeric shape and checking decimal counts against a limit held
 * in the constraint's value.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.Expression;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal abstract class ConstraintValidatorBase : IConstraintValidator
    {
        /// <summary>
        /// Accepts a leading '-', '.' or digit, then digits, an optional run of '.' or ',' and more
        /// digits, so "-12,5" and ".5" match but "1.2.3" does not.
        /// </summary>
        private static readonly Regex NumberMatch = new Regex(@"^([-]|[.]|[-.]|[0-9])[0-9]*[.,]*[0-9]*$");
        protected ICurrentAnswerHelper CurrentAnswerHelper { get; private set; }

        protected ConstraintValidatorBase(ICurrentAnswerHelper currentAnswerHelper)
        {
            Ensure.ArgumentNotNull(currentAnswerHelper, "currentAnswerHelper");

            CurrentAnswerHelper = currentAnswerHelper;
        }
        public abstract bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider);

        protected int AnswerCount(InterviewData interviewData)
        {
            return CurrentAnswerHelper.AnswerCount(null, interviewData, false);
        }

        protected static bool IsNumeric(string answer)
        {
            var trimmedAnswer = answer.Trim();

            // Blank or whitespace-only answers count as numeric.
            return trimmedAnswer.Length == 0 || NumberMatch.IsMatch(trimmedAnswer);
        }

        /// <summary>
        /// With afterDot, this counts digits after the last '.', resetting at each dot, and returns
        /// 0 when there is no dot. Without it, it counts digits before the first '.'. For "12.345"
        /// that gives 3 and 2. Commas and other characters are ignored.
        /// </summary>
        private static int CountDecimals(string value, bool afterDot)
        {
            int numberOfDigits;
            int i;
            var foundDot = false;
            for (numberOfDigits = i = 0; i < value.Length; i++)
            {
                if (Char.IsDigit(value[i]))
                {
                    numberOfDigits++;
                }
                else if (value[i] == '.')
                {
                    if (!afterDot)
                    {
                        break;
                    }
                    numberOfDigits = 0;
                    foundDot = true;
                }
            }
            if (afterDot && !foundDot)
            {
                numberOfDigits = 0;
            }
            return numberOfDigits;
        }

        protected string ValidateDecimals(InterviewData interviewData, ISegmentBuilder segment, bool afterDot,
            Constraint constraint, string id)
        {
            Unused.Parameter(segment);

            // The constraint value must be an integer in invariant culture, or parsing throws.
            int maxNumberOfDecimals = int.Parse(constraint.Value, CultureInfo.InvariantCulture);
            // With an id, only that answer is checked, and a missing answer passes. The result is
            // the offending value, or null when valid.
            if (id != null)
            {
                var answerValue = CurrentAnswerHelper.FindAnswerValue(id, interviewData);
                if (answerValue != null && CountDecimals(answerValue, afterDot) > maxNumberOfDecimals)
                {
                    return answerValue;
                }
                return null;
            }
            // Without an id, the first answer over the limit is returned.
            foreach (var answer in interviewData.Answers)
            {
                if (CountDecimals(answer.Value, afterDot) > maxNumberOfDecimals)
                {
                    return answer.Value;
                }
            }
            return null;
        }
    }
}
