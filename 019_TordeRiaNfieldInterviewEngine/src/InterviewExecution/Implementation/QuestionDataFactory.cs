/*
 * Creates the three kinds of question data: codes, numeric value and text. Each one gets the
 * change factory this singleton receives, so its edits can log undo entries.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IQuestionDataFactory), Behavior = BindingBehavior.Singleton)]
	internal class QuestionDataFactory : IQuestionDataFactory
	{
		private readonly IChangeFactory _changeFactory;

		public QuestionDataFactory(IChangeFactory changeFactory)
		{
			Ensure.ArgumentNotNull(changeFactory, "changeFactory");

			_changeFactory = changeFactory;
		}

		/// <summary>
		/// The multiple flag decides whether AddCode replaces the held code or adds another beside
		/// it.
		/// </summary>
		public IQuestionData CreateQuestionDataCodes(string id, bool multiple, IField recordPosition)
		{
			return new QuestionDataCodes(id, multiple, recordPosition, _changeFactory);
		}

		public IQuestionData CreateQuestionDataValue(string id, IField recordPosition)
		{
			return new QuestionDataValue(id, recordPosition, _changeFactory);
		}

		public IQuestionData CreateQuestionDataText(string id, IField recordPosition, bool onlyOpenAnswers)
		{
			return new QuestionDataText(id, recordPosition, _changeFactory, onlyOpenAnswers);
		}
	}
}
