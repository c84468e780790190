/*
 * Queries a collection of Answer items by answer id or by value: whether a category is checked,
 * what value an answer has, whether an answer is present, and how many answers match. Every member
 * receives the answers to search as an argument instead of holding them.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.QuickCode;
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface ICurrentAnswerHelper
    {
        bool DetermineIfCategoryIsChecked(string id, IEnumerable<Answer> answers);
        string FindAnswerValue(string answerId, IEnumerable<Answer> answers);
        /// <summary>
        /// The question type is passed so that matching by id prefix can depend on what kind of
        /// question it is.
        /// </summary>
        IEnumerable<string> FindAnswerValuesStartingWithId(string answerId, IEnumerable<Answer> answers, QuickCodeQuestionType questionType);
        bool IsRequiredAnswerPresent(string answerId, IEnumerable<Answer> answers);
        bool AnswerValuePresent(string value, IEnumerable<Answer> answers);
        string AnswerValueId(string value, IEnumerable<Answer> answers);
        /// <summary>
        /// The excludeCategoryOpenAnswers flag is shared with GetAnswers, so counting and listing
        /// can ignore category open answers in the same way.
        /// </summary>
        int AnswerCount(string id, IEnumerable<Answer> answers, bool excludeCategoryOpenAnswers);
        IEnumerable<Answer> GetAnswers(string id, IEnumerable<Answer> answers, bool excludeCategoryOpenAnswers);
    }
}
