/*
 * Checks numeric answers against a range constraint written as ';'-separated parts, each part
 * being one number or two numbers joined by "TO". On failure it sets a range error with a
 * localized message that names the bad answer and the range. No answers, or a constraint with no
 * parts, passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[ConstraintValidatorDefinition(ConstraintName.Range)]
	internal class RangeConstraintValidator : ConstraintValidatorBase
	{
		private static readonly char[] RangeSplitter1 = new[] { ';' };
		private static readonly string[] RangeSplitter2 = new[] { "TO" };

		public RangeConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
			:base(currentAnswerHelper)
		{
		}

		public override bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
		{
			if (AnswerCount(interviewData) == 0)
				return true;

			var range = ConstructRange(constraint.Value);
			if (null == range)
				return true;

			double parsedValue;
			string wrongValue = null;

			// Without a container id, every answer is checked and the first out-of-range one is
			// reported; answers that are not numbers are skipped.
			if (null == container.Id)
			{
				foreach (var answer in interviewData.Answers)
				{
					if (double.TryParse(answer.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedValue))
						if (!InRange(parsedValue, range))
						{
							wrongValue = answer.Value;
							break;
						}
				}
			}
			else
			{
				var answerValue = CurrentAnswerHelper.FindAnswerValue(container.Id, interviewData);
				if (null != answerValue && double.TryParse(answerValue, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedValue))
					if (!InRange(parsedValue, range))
					{
						wrongValue = answerValue;
					}
			}

			if (null == wrongValue)
				return true;

			segment.ValidationError = ValidationErrorCode.Tel_RangeConstraintFailed;
			// The message template's {answer} and {range} placeholders are filled with the
			// offending text and the raw constraint.
			segment.ValidationErrorText =
				localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.NotInRange)
				                     .MessageFormat.Replace("{answer}", wrongValue).Replace("{range}", constraint.Value);

			return false;
		}

		private static IEnumerable<double[]> ConstructRange(string rangeString)
		{
			var ranges = rangeString.Split(RangeSplitter1, StringSplitOptions.RemoveEmptyEntries);
			if (ranges.Length == 0)
				return null;

			var result = new List<double[]>();
			foreach (var r in ranges)
			{
				var pair = r.Split(RangeSplitter2, StringSplitOptions.RemoveEmptyEntries);
				// Example: "1 TO 5;10" yields [1,5] and [10,10]; NumberStyles.Number allows
				// surrounding spaces, and a part that is not a number throws.
				var first = double.Parse(pair[0], NumberStyles.Number, CultureInfo.InvariantCulture);
				var second = (pair.Length > 1) ? double.Parse(pair[1], NumberStyles.Number, CultureInfo.InvariantCulture) : first;
				result.Add(new[] { first, second });
			}
			return result;
		}

		private static bool InRange(double value, IEnumerable<double[]> range)
		{
			// Bounds are inclusive and one matching part is enough: 7 fails both [1,5] and
			// [10,10], while 10 passes.
			foreach (var range2 in range)
				if (value >= range2[0] && value <= range2[1])
					return true;

			return false;
		}

	}
}
