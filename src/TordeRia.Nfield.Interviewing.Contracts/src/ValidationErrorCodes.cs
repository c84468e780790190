/*
 * Segment validation error codes with implicit values counting from zero, so None is 0,
 * InvalidCode is 1 and DoNotUseButtonWithOtherAnswer is 16; inserting a member shifts every later
 * value.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public enum ValidationErrorCodes
    {
        None,
        InvalidCode,
        ExclusiveCategory,
        TooManyDigitsFraction,
        AnswerTooLong,
        MustBeNumeric,
        MoreThenMaximum,
        LessThenMinimum,
        TooManyDigitsInIntegerPart,
        NotInRange,
        AnswerRequired,
        ItemNotAnswered,
        TooManyAnswers,
        TooFewAnswers,
        InterviewButtonUnavailable,
        DoNotUseBrowserButtonToNavigate,
        DoNotUseButtonWithOtherAnswer
    }
}
