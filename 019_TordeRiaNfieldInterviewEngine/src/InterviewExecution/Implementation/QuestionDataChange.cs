/*
 * Undo entry for a whole question's data being added to or removed from the interview's question
 * data, reverted through the context's IInterviewQuestionData extension.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal class QuestionDataChange : IChange
	{
		private IQuestionData _questionData;
		private bool _removeData;

		internal QuestionDataChange(IQuestionData questionData, bool removeData)
		{
			Ensure.ArgumentNotNull(questionData, "questionData");
			_questionData = questionData;
			_removeData = removeData;
		}

		public void Undo(IExecutionContext context)
		{
			var interviewData = context.GetExtension<IInterviewQuestionData>();
			// True removes the data again; otherwise it is added back.
			if(_removeData)
			{
				interviewData.Remove(_questionData);
			}
			else
			{
				interviewData.Add(_questionData, null);
			}
		}
	}
}
