/*
 * Undo entry holding a text answer's earlier string, which is written back with a null history so
 * the restore is not logged; null empties the answer.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataTextChange : IChange
	{
		private readonly IQuestionData _questionData;
		private readonly string _value;

		internal QuestionDataTextChange(IQuestionData questionData, string value)
		{
			Ensure.ArgumentNotNull(questionData, "questionData");

			_questionData = questionData;
			_value = value;
		}

		public void Undo(IExecutionContext context)
		{
			_questionData.SetTextValue(_value, null);
		}
	}
}
