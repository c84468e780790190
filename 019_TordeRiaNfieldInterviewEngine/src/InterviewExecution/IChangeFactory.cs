/*
 * Creates undoable change records for each kind of interview state that can be rolled back: repeat
 * order and activation, subroutine activation, question data and its codes, open answers, text and
 * values, random numbers, variables, styles, template and theme, and default rendering directives.
 * Each record is an IChange, which is added to a change history and undone later.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IChangeFactory
    {
        IChange CreateOrderChange(IExecutingBlock repeatInstance, int repetitionOrder);
        IChange CreateQuestionDataChange(IQuestionData questionData, bool removeData);
        IChange CreateQuestionDataCodeChange(IQuestionData questionData, int code, bool removeCode);
        IChange CreateQuestionDataOpenAnswerChange(IQuestionData questionData, string id, string value);
        IChange CreateQuestionDataTextChange(IQuestionData questionData, string value);
        IChange CreateQuestionDataValueChange(IQuestionData questionData, double value, bool valueValid);
        IChange CreateRandomNumberChange(IUndoRandomNumber undoRandomNumber, int number);
        IChange CreateRepeatActivateChange(IExecutingBlock repeatInstance);
        /// <summary>
        /// Deactivating a repeat records the repetitions array as well as the instance.
        /// </summary>
        IChange CreateRepeatDeactivateChange(IExecutingBlock repeatInstance, int[] repetitions);
        IChange CreateSubroutineActivateChange(IExecutingBlock subroutineInstance);
        IChange CreateSubroutineDeactivateChange(IExecutingSubroutine subroutineInstance);
        /// <summary>
        /// VariableValuesHelper calls this after each write, passing the table, the variable index
        /// and the variable that SetValueByIndex returned.
        /// </summary>
        IChange CreateVariableChange(IVariableTable variableTable, int index, IVariable value);
        IChange CreateStylesChange(IEnumerable<Style> styles);
        IChange CreateTemplateChange(string templateName, string themeName);
        IChange CreateDefaultRenderingDirectiveChange(QuickCodeQuestionType questionType, string directive);
    }
}
