namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// The error code that can be returned in relation to an validation of an respondent answer
    /// </summary>
    public enum ValidationErrorCode
    {
        /// <summary>
        /// Zero is the default value and means the last validation passed. Segment.ValidationError
        /// starts as None.
        /// </summary>
        None = 0,
        /// <summary>
        /// The value provided does not match any available category.
        /// </summary>
        InvalidCode,
        /// <summary>
        /// An exclusive category was used together with other categories
        /// </summary>
        ExclusiveCategory,
        /// <summary>
        /// Too many digits after the decimal point in the answer
        /// </summary>
        TooManyDigitsFraction,
        /// <summary>
        /// The answer was too long
        /// </summary>
        AnswerTooLong,
        /// <summary>
        /// The answer had non-digit characters in it (- and . are also accepted)
        /// </summary>
        MustBeNumeric,
         /// <summary>
        /// The answer's value is more than the specified maximum.
        /// </summary>
        MoreThenMaximum,
        /// <summary>
        /// The answer's value is less than the specified minimum.
        /// </summary>
        LessThenMinimum,
        /// <summary>
        /// TooManyDigitsInWholePart.
        /// </summary>
        TooManyDigitsInIntegerPart,
        /// <summary>
        /// The answer's value is not within a specified range.
        /// </summary>
        NotInRange,
        /// <summary>
        /// An answer is required.
        /// </summary>
        AnswerRequired,
        /// <summary>
        /// An item in a category was not answered.
        /// </summary>
        ItemNotAnswered,
        /// <summary>
        /// Too many answers were provided.
        /// </summary>
        TooManyAnswers,
        /// <summary>
        /// More answers are required to progress.
        /// </summary>
        TooFewAnswers,
        /// <summary>
        /// A different interview button should have been used
        /// </summary>
        InterviewButtonUnavailable,
        /// <summary>
        /// An button on the device itself was used to attempt to progress the interview e.g. the browser back button
        /// </summary>
        DoNotUseBrowserButtonToNavigate,
        /// <summary>
        /// A button wasn't expected when combined with another response e.g. 'Don't know' when choosing a category 
        /// other than that.
        /// </summary>
        DoNotUseButtonWithOtherAnswer,
    }
}
