/*
 * Undo entry that restores a numeric answer's earlier state: it clears the answer if it was empty
 * and otherwise sets the old number, with a null history so nothing new is logged.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataValueChange : IChange
	{
		private readonly IQuestionData _questionData;
		private readonly double _value;
		private readonly bool _valueValid;

		internal QuestionDataValueChange(IQuestionData questionData, double value, bool valueValid)
		{
			Ensure.ArgumentNotNull(questionData, "questionData");

			_questionData = questionData;
			_value = value;
			_valueValid = valueValid;
		}

		public void Undo(IExecutionContext context)
		{
			if (!_valueValid)
			{
				_questionData.Clear(null);
			}
			else
			{
				_questionData.SetValue(_value, null);
			}
		}
	}
}
