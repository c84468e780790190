/*
 * Undo entry holding an open answer's earlier value, which is written back with a null history so
 * the restore is not logged; a null value removes the entry in QuestionDataCodes.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataOpenAnswerChange : IChange
	{
		private readonly IQuestionData _questionData;
		private readonly string _id;
		private readonly string _value;

		internal QuestionDataOpenAnswerChange(IQuestionData questionData, string id, string value)
		{
			Ensure.ArgumentNotNull(questionData, "questionData");

			_questionData = questionData;
			_id = id;
			_value = value;
		}

		public void Undo(IExecutionContext context)
		{
			_questionData.SetOpenAnswer(_id, _value, null);
		}
	}
}
