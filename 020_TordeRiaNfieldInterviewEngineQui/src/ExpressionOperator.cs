/*
 * Lists the operator and token kinds an expression argument can carry, from arithmetic, comparison
 * and logic to references, ordering and string functions, and ICommandArgument exposes one of
 * them. Members have implicit values counting from 0 in declaration order, with Subtract as 0 and
 * Negate as 1, so inserting or reordering a member renumbers every member after it.
 */
using System;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public enum ExpressionOperator
    {
        Subtract,

        Negate,

        Range,

        Semicolon,

        Code,

        Not,

        Multiply,

        Divide,

        Add,

        Equals,

        NotEqual,

        LessThanOrEqual,

        GreaterOrEqual,

        LessThan,

        GreaterThan,

        And,

        Or,

        QuestionReference,

        Field,

        BraceOpen,

        BraceClose,

        Random,

        Repetition,

        PictureWidth,

        PictureHeight,

        FormIndex,

        ConjointAListReference,

        ConjointBListReference,

        ToRange,
        
        AnswerOrder,

        RandomOrder,

        FunctionArgumentSeparator,

        // String functions
        FunctionStringLength,

        FunctionSubstring,

        FunctionStringIndex,

        FunctionStringToLower,

        FunctionStringToUpper,

        FunctionStringTrim,

        FunctionStringFindMatch,

        FunctionStringHasMatch
    }
}
