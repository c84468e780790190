/*
 * Reasons an answer or a navigation fails validation, numbered 0 to 16 with None at zero. Some
 * mirror ConstraintName entries, such as NotInRange for Range.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    public enum ValidationErrorCode
    {
        None = 0,
        InvalidCode = 1,
        ExclusiveCategory = 2,
        TooManyDigitsFraction = 3,
        AnswerTooLong = 4,
        MustBeNumeric = 5,
        MoreThenMaximum = 6,
        LessThenMinimum = 7,
        TooManyDigitsInIntegerPart = 8,
        NotInRange = 9,
        AnswerRequired = 10,
        ItemNotAnswered = 11,
        TooManyAnswers = 12,
        TooFewAnswers = 13,
        InterviewButtonUnavailable = 14,
        DoNotUseBrowserButtonToNavigate = 15,
        DoNotUseButtonWithOtherAnswer = 16,
    }
}
