/*
 * Queries the current interview data: whether a category is checked, the value of an answer by id
 * or by id prefix for a question type, whether a required answer or a value is present, which id
 * holds a value, and how many answers an id has, with or without category open answers.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    interface ICurrentAnswerHelper
    {
        bool DetermineIfCategoryIsChecked( string id, InterviewData current );
        string FindAnswerValue( string answerId, InterviewData current );
        string FindAnswerValueStartingWithId( string answerId, InterviewData current, QuickCodeQuestionType questionType );
        bool IsRequiredAnswerPresent( string answerId, InterviewData current );
        bool AnswerValuePresent(string value, InterviewData current);
        string AnswerValueId(string value, InterviewData current);
        int AnswerCount( string id, InterviewData current, bool excludeCategoryOpenAnswers );
    }
}
