/*
 * Undo entry for one code being added to or removed from a question's data.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataCodeChange : IChange
	{
		private readonly IQuestionData _questionData;
		private readonly bool _removeCode;
		private readonly int _code;

		internal QuestionDataCodeChange(IQuestionData questionData, int code, bool removeCode)
		{
			Ensure.ArgumentNotNull(questionData, "questionData");

			_questionData = questionData;
			_code = code;
			_removeCode = removeCode;
		}

		public void Undo(IExecutionContext context)
		{
			// QuestionDataCodes records true when it adds a code, so undo removes it; the null
			// history keeps the undo itself from being logged.
			if (_removeCode)
			{
				_questionData.RemoveCode(_code, null);
			}
			else
			{
				_questionData.AddCode(_code, null);
			}
		}
	}
}
