/*
 * Checks that a numeric answer in a container falls inside at least one range listed in the
 * constraint value. The constraint string is parsed into start/end pairs, and the answer is parsed
 * with the invariant culture. Then the answer must lie within one pair's inclusive bounds. When
 * there is no answer, no usable range, no answer value or a non-numeric value, the result is
 * Valid. Otherwise the segment gets the NotInRange error and text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.ConstraintValidators
{
    [ConstraintValidatorDefinition(ConstraintName.Range)]
    internal class RangeConstraintValidator : IConstraintValidator
    {
        /// <summary>
        /// Separates independent entries, as in "1 to 5;10".
        /// </summary>
        private static readonly char[] IndividualEntriesSeparator = {';'};
        /// <summary>
        /// Splits one entry into its start and end; an entry without "to" yields a single part.
        /// </summary>
        private static readonly string[] RangeEntryPartsSeparator = {"to"};

        private readonly ICurrentAnswerHelper _currentAnswerHelper;

        public RangeConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
        {
            _currentAnswerHelper = currentAnswerHelper;
        }

        public ConstraintValidatorResult Validate(IEnumerable<Answer> answers, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            var answerCount = _currentAnswerHelper.AnswerCount(container.Id, answers, false);
            if (answerCount == 0)
            {
                return ConstraintValidatorResult.Valid;
            }

            // Example: "1 to 5;10" becomes [[1,5],[10,10]], so 3 and 10 pass while 7 fails.
            var range = ConstructRange(constraint.Value);
            if (range.Count == 0)
            {
                return ConstraintValidatorResult.Valid;
            }

            var answerValue = _currentAnswerHelper.FindAnswerValue(container.Id, answers);
            if (answerValue == null)
            {
                return ConstraintValidatorResult.Valid;
            }

            double answerDecimal;
            // Non-numeric text never fails this constraint, because parsing failure returns Valid.
            if (!double.TryParse(answerValue, NumberStyles.Number, CultureInfo.InvariantCulture, out answerDecimal))
            {
                return ConstraintValidatorResult.Valid;
            }

            // Both bounds are inclusive, so with [1,5] the values 1 and 5 pass.
            if (range.Any(rangeItem => rangeItem[0] <= answerDecimal && answerDecimal <= rangeItem[1]))
            {
                return ConstraintValidatorResult.Valid;
            }

            var errorValue = answerValue;

            segment.ValidationError = ValidationErrorCode.NotInRange;
            segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.NotInRange).MessageFormat
                                                              .Replace("{answer}", errorValue)
                                                              .Replace("{range}", constraint.Value);
            return ConstraintValidatorResult.Invalid;
        }

        /// <summary>
        /// Builds one two-element array per entry. A single number becomes a range whose start and
        /// end are equal. Splitting "1 to 5" leaves "1 " and " 5"; NumberStyles.Number allows the
        /// surrounding spaces. Text that does not parse makes double.Parse throw a FormatException,
        /// so a malformed constraint value raises an exception instead of producing an empty list.
        /// </summary>
        private static ICollection<double[]> ConstructRange(string rangeString)
        {
            return rangeString.Split(IndividualEntriesSeparator, System.StringSplitOptions.RemoveEmptyEntries)
                              .Select(v => v.Split(RangeEntryPartsSeparator, System.StringSplitOptions.RemoveEmptyEntries)).Select(e => new {Start = ParseNumber(e[0]), Entry = e})
                              .Select(e => new[] { e.Start, e.Entry.Length > 1 ? ParseNumber(e.Entry[1]) : e.Start }).ToList();
        }

        private static double ParseNumber(string value)
        {
            return double.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}
