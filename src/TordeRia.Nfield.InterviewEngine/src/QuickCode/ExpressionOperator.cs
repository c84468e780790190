/*
 * Expression operators and functions numbered explicitly and contiguously from 0 to 49; Subtract,
 * not a neutral value, is the zero default, so an unset ExpressionOperator reads as Subtract.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum ExpressionOperator
    {
        Subtract = 0,
        Negate = 1,
        Range = 2,
        Semicolon = 3,
        Code = 4,
        Not = 5,
        Multiply = 6,
        Divide = 7,
        Add = 8,
        Equals = 9,
        NotEqual = 10,
        LessThanOrEqual = 11,
        GreaterOrEqual = 12,
        LessThan = 13,
        GreaterThan = 14,
        And = 15,
        Or = 16,
        QuestionReference = 17,
        Field = 18,
        BraceOpen = 19,
        BraceClose = 20,
        Random = 21,
        Repetition = 22,
        PictureWidth = 23,
        PictureHeight = 24,
        FormIndex = 25,
        ConjointAListReference = 26,
        ConjointBListReference = 27,
        ToRange = 28,
        AnswerOrder = 29,
        RandomOrder = 30,
        /// <summary>
        /// Numbers are explicit, so placing a member anywhere in the list changes no other value; a
        /// new member needs its own unused number, 50 onward.
        /// </summary>
        FunctionArgumentSeparator = 31,
        FunctionStringLength = 32,
        FunctionSubstring = 33,
        FunctionStringIndex = 34,
        FunctionStringToLower = 35,
        FunctionStringToUpper = 36,
        FunctionStringTrim = 37,
        FunctionStringFindMatch = 38,
        FunctionStringHasMatch = 39,
        MatrixStatement = 40,
        FunctionProperty = 41,
        FunctionJson = 42,
        FunctionPropertyListFilter = 43,
        FunctionDateTimeAdd = 44,
        FunctionDateTimeSpan = 45,
        FunctionDateTimeDayOfWeek = 46,
        FunctionDateTimeWeekNumber = 47,
        FunctionButton = 48,
        FunctionStringReplace = 49
    }
}
