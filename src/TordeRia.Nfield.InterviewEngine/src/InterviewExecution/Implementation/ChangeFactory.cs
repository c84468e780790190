/*
 * Builds each kind of IChange undo record from the values a caller passes, with one method per
 * change type, and returns it as IChange. Every method only calls a constructor, so no call
 * depends on another and nothing is kept between calls. Callers pick the method that matches what
 * they are about to alter.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// The Binding attribute registers this class under IChangeFactory with singleton behavior;
    /// since the class has no fields, sharing one instance carries no state between callers.
    /// </summary>
    [Binding(typeof(IChangeFactory), Behavior = BindingBehavior.Singleton)]
    internal class ChangeFactory : IChangeFactory
    {
        public IChange CreateOrderChange(IExecutingBlock repeatInstance, int repetitionOrder)
        {
            return new OrderChange(repeatInstance, repetitionOrder);
        }

        public IChange CreateQuestionDataChange(IQuestionData questionData, bool removeData)
        {
            return new QuestionDataChange(questionData, removeData);
        }

        /// <summary>
        /// The bool flags here and in CreateQuestionDataChange are forwarded unchanged; the factory
        /// reads none of its arguments, so a null questionData is not rejected at this point.
        /// </summary>
        public IChange CreateQuestionDataCodeChange(IQuestionData questionData, int code, bool removeCode)
        {
            return new QuestionDataCodeChange(questionData, code, removeCode);
        }

        public IChange CreateQuestionDataOpenAnswerChange(IQuestionData questionData, string id, string value)
        {
            return new QuestionDataOpenAnswerChange(questionData, id, value);
        }

        public IChange CreateQuestionDataTextChange(IQuestionData questionData, string value)
        {
            return new QuestionDataTextChange(questionData, value);
        }

        public IChange CreateQuestionDataValueChange(IQuestionData questionData, double value, bool valueValid)
        {
            return new QuestionDataValueChange(questionData, value, valueValid);
        }

        public IChange CreateRandomNumberChange(IUndoRandomNumber undoRandomNumber)
        {
            return new RandomNumberChange();
        }

        /// <summary>
        /// Works for any IChange with a public parameterless constructor, such as
        /// DefaultRenderingDirectiveChange; the new instance carries only what that constructor
        /// sets, so it fits change types needing no arguments.
        /// </summary>
        public IChange CreateTypedChange<T>() where T : IChange, new() { return new T(); }

        public IChange CreateRepeatActivateChange(IExecutingBlock repeatInstance)
        {
            return new RepeatActivateChange(repeatInstance);
        }

        public IChange CreateRepeatDeactivateChange(IExecutingBlock repeatInstance, int[] repetitions)
        {
            return new RepeatDeactivateChange(repeatInstance, repetitions);
        }

        public IChange CreateSubroutineActivateChange(IExecutingBlock subroutineInstance)
        {
            return new SubroutineActivateChange(subroutineInstance);
        }

        public IChange CreateSubroutineDeactivateChange(IExecutingSubroutine subroutineInstance)
        {
            return new SubroutineDeactivateChange(subroutineInstance);
        }

        /// <summary>
        /// The index is passed through here without any range check.
        /// </summary>
        public IChange CreateVariableChange(int index, IVariable value)
        {
            return new VariableChange(index, value);
        }

        /// <summary>
        /// The styles sequence is handed over as given and is not enumerated here, so the created
        /// change decides when, and whether, it is read.
        /// </summary>
        public IChange CreateStylesChange(IEnumerable<Style> styles)
        {
            return new StylesChange(styles);
        }

        public IChange CreateTemplateChange(string templateName, string themeName)
        {
            return new TemplateChange(templateName, themeName);
        }

        public IChange CreateDefaultRenderingDirectiveChange(QuickCodeQuestionType questionType, string directive)
        {
            return new DefaultRenderingDirectiveChange(questionType, directive);
        }

        public IChange CreateGlobalOptionsChange(IEnumerable<UIOption> globalOptions)
        {
            return new GlobalOptionsChange(globalOptions);
        }

        public IChange CreateRecordingChange(ISoundRecorder recorder, int position, int length, string action)
        {
            return new RecordingChange(recorder, position, length, action);
        }

        public IChange CreateQuestionDataAnswerOrderChange(IQuestionData questionData, string orderedAnswers)
        {
            return new AnswerOrderChange(questionData, orderedAnswers);
        }

        public IChange CreateStratificationChange(string extraInformation)
        {
            return new StratificationChange(extraInformation);
        }
    }
}
