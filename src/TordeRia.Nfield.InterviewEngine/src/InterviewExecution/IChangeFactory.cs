/*
 * Builds IChange instances for the kinds of interview-state mutation the engine records, from
 * question data and repeat or subroutine activation to presentation settings and recordings.
 * Callers get an IChange back without referring to any concrete change class.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IChangeFactory
    {
        IChange CreateOrderChange(IExecutingBlock repeatInstance, int repetitionOrder);
        /// <summary>
        /// The boolean flags here and on the code variant tell the change whether data or a code is
        /// being removed rather than added.
        /// </summary>
        IChange CreateQuestionDataChange(IQuestionData questionData, bool removeData);
        IChange CreateQuestionDataCodeChange(IQuestionData questionData, int code, bool removeCode);
        IChange CreateQuestionDataOpenAnswerChange(IQuestionData questionData, string id, string value);
        IChange CreateQuestionDataTextChange(IQuestionData questionData, string value);
        IChange CreateQuestionDataValueChange(IQuestionData questionData, double value, bool valueValid);
        IChange CreateRandomNumberChange(IUndoRandomNumber undoRandomNumber);
        /// <summary>
        /// The new() constraint requires a parameterless constructor, so this covers change types
        /// that carry no captured arguments.
        /// </summary>
        IChange CreateTypedChange<T>() where T : IChange, new();
        IChange CreateRepeatActivateChange(IExecutingBlock repeatInstance);
        /// <summary>
        /// Deactivation takes the repetition numbers as an array, unlike activation, which takes
        /// only the repeat instance.
        /// </summary>
        IChange CreateRepeatDeactivateChange(IExecutingBlock repeatInstance, int[] repetitions);
        IChange CreateSubroutineActivateChange(IExecutingBlock subroutineInstance);
        /// <summary>
        /// Deactivation takes an IExecutingSubroutine, while activation accepts any
        /// IExecutingBlock.
        /// </summary>
        IChange CreateSubroutineDeactivateChange(IExecutingSubroutine subroutineInstance);
        IChange CreateVariableChange(int index, IVariable value);
        IChange CreateStylesChange(IEnumerable<Style> styles);
        IChange CreateTemplateChange(string templateName, string themeName);
        IChange CreateDefaultRenderingDirectiveChange(QuickCodeQuestionType questionType, string directive);
        IChange CreateGlobalOptionsChange(IEnumerable<UIOption> globalOptions);
        IChange CreateRecordingChange(ISoundRecorder recorder, int position, int length, string action);
        IChange CreateQuestionDataAnswerOrderChange(IQuestionData questionData, string orderedAnswers);
        IChange CreateStratificationChange(string extraInformation);
    }
}
