/*
 * Wraps the answer recorded for a question so that expressions can read it as a number, a code
 * list, text or JavaScript. A missing answer reads as 0, no codes, empty text, and a Q('id') call
 * in JavaScript.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
	[ProtoContract]
	internal class QuestionDataEvaluatorResult : ExpressionEvaluatorResultBase
	{
		private readonly IQuestionData _questionData;

		public QuestionDataEvaluatorResult()
		{
		}

		public QuestionDataEvaluatorResult(
			IQuestionData questionData, int questionNumber, string questionId, bool isText)
		{
			_questionData = questionData;
			QuestionNumber = questionNumber;
			QuestionId = questionId;
			IsTextData = isText;
		}

		public bool IsTextData { get; }

		public bool IsUseButton => _questionData is QuestionDataUseButton;

		public override double ToDouble()
		{
			return _questionData?.Value ?? 0;
		}

		public override bool ToBoolean()
		{
			return Convert.ToBoolean(ToDouble());
		}

		public override IEnumerable<int> Values
		{
			get
			{
				// A use-button answer exposes its numeric value as its single code. Other answers
				// use their code list, or none when there is no data.
				return IsUseButton
					? new[] { (int)_questionData.Value }
					: _questionData?.Codes ?? Array.Empty<int>();
			}
		}

		/// <summary>
		/// Without data, this falls back to the DefineQuestion template filled in with QuestionId.
		/// </summary>
		public override string JavaScriptRepresentation => _questionData?.JavaScriptRepresentation ??
														   string.Format(CultureInfo.InvariantCulture,
															   JavaScriptMethods.DefineQuestion, QuestionId);

		public override int QuestionNumber { get; }

		public override string QuestionId { get; }

		public override string ToString()
		{
			return _questionData?.TextValue ?? string.Empty;
		}

		/// <summary>
		/// Text answers compare ordinally against strings or other text answers, with the result
		/// clamped to -1, 0 or 1. Every other pairing uses the base comparison.
		/// </summary>
		public override int CompareTo(IExpressionEvaluatorResult other)
		{
			if (!IsTextData)
			{
				return base.CompareTo(other);
			}

			if (!(other is StringExpressionEvaluatorResult) && !((other as QuestionDataEvaluatorResult)?.IsTextData ?? false))
			{
				return base.CompareTo(other);
			}

			var result = string.Compare(ToString(), other.ToString(), StringComparison.Ordinal);
			if (result != 0)
			{
				// Clamping turns a raw result of -7 into -1.
				return result/Math.Abs(result);
			}
			return 0;
		}
	}
}
