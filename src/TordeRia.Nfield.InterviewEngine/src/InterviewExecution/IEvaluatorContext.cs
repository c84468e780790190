/*
 * Gives the expression evaluator read access to the running interview: variable values and
 * definitions, answers, categories, form items, answer and display order, random numbers, and the
 * current repeat and response block. It also tracks which questions are visible, how variables are
 * tracked, and the data-map generation mode. This makes it the one object an evaluation reads from
 * when it resolves references.
 */
using TordeRia.Nfield.InterviewEngine.Interfaces;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Builders.DataMap;
using System.Collections.Generic;
using System.Threading;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IEvaluatorContext
    {
        /// <summary>
        /// Variables can be read by index or by name; arrayIndex defaults to 0, so a call without
        /// it reads the first element.
        /// </summary>
        object GetVariableValue(int variableIndex, int arrayIndex = 0);
        object GetVariableValue(string variableName, int arrayIndex = 0);
        IExpressionEvaluatorResult GetAnswer(int questionNumber, int index);
        /// <summary>
        /// This overload adds a buttonAnswer flag; the two-argument form leaves the choice to the
        /// implementation.
        /// </summary>
        IExpressionEvaluatorResult GetAnswer(int questionNumber, int index, bool buttonAnswer);
        IResponseBlock FindCategory(int questionNumber, int categoryReference);
        IResponseBlock FindCategory(int questionNumber, CategorySearchCriteria criteria);
        /// <summary>
        /// useLanguage defaults to false, so callers must opt in to any language-dependent category
        /// selection.
        /// </summary>
        IEnumerable<IResponseBlock> AllCategories(int questionNumber, bool useLanguage = false);
        IEnumerable<int> AllFormItemNumbers(int questionNumber);
        IVariableDefinition GetVariableDefinition(int variableIndex);
        IExecutingBlock CurrentRepeat { get; }
        IResponseBlock CurrentResponseBlock { get; set; }
        IExpressionEvaluatorResult GetAnswerOrder(int questionNumber, int n);
        IExpressionEvaluatorResult GetDisplayOrder(int questionNumber, int n);
        IExpressionEvaluatorResult GetRandomNumber(int intValue);
        IExpressionEvaluateCounter GetExpressionEvaluateCounter();

        /// <summary>
        /// These three members manage a set of visible questions: it is cleared, filled
        /// asynchronously from a compound block, and then queried for each question block.
        /// </summary>
        void ClearVisibleQuestions();
        Task AddVisibleQuestionsAsync(ICompoundBlock parent, CancellationToken cancellationToken);
        bool QuestionIsVisibleInBlock(IQuestionBlock questionBlock);

        IBlockFinder BlockFinder { get; }
        IInterviewContext InterviewContext { get; }
        /// <summary>
        /// usedInCategoryReference tells the context whether the repetition was hit while a
        /// category reference was being resolved.
        /// </summary>
        void NotifyRepetition(bool usedInCategoryReference);

        bool IgnoreTrackedVariables { get; set; }
        bool IsTracked(string name);
        bool IsGeneratingDataMap { get; }
        IField GetFormItemField(int questionNumber, int formItemIndex);

        bool HasMode(DataMapBuilderMode mode);
        /// <summary>
        /// Follows the Try pattern: the bool reports whether the id was found, and questionNumber
        /// carries the result.
        /// </summary>
        bool TryGetQuestionNumberById(string questionId, out int questionNumber);

        IResponseBlock FindUseButton(int questionNumber, int buttonResponseCode);
    }
}
