/*
 * Singleton that creates the question data variants. Each editable variant receives the shared
 * change factory so its edits can be recorded for undo. The interview-data variant is built from
 * stored answers and receives none.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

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

        public IQuestionData CreateQuestionDataCodes(string id, bool multiple, IField recordPosition)
        {
            // With multiple false, the data keeps at most one code, because each add clears the
            // previous codes.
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

        public IQuestionData CreateQuestionDataForInterviewData(string id, QuestionDataType dataType, IEnumerable<Answer> answers)
        {
            // A null answers list gives empty data with no codes and an empty value.
            return new QuestionDataForInterviewData(id, dataType, answers);
        }

        public IQuestionData CreateQuestionDataUseButtons(string id, IField recordPosition)
        {
            return new QuestionDataUseButton(id, recordPosition, _changeFactory);
        }
    }
}
