/*
 * Defines each validation error message as a shared static instance that pairs an Id with a
 * default message format. The formats use named placeholders in braces, such as {answer} or
 * {maximum}. The setters are private, so definitions can only be created inside this class.
 * Callers pick a definition by field or from All and hand it to
 * ILanguageLocalizationProvider.GetLocalizedErrorMessage together with a language code.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Definition of an error message that will be shown when validating an screen
    /// </summary>
    public class ErrorMessageDefinition
    {
        /// <summary>
        /// The ID of the error message
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The default error message to display when no localized version is present
        /// (is formatted as a C Sharp format string using named replacement parameters in braces)
        /// </summary>
        public string DefaultMessageFormat { get; private set; }

        #region Validation error messages

        /// <summary>
        /// The Id matches the field name, as it does for every definition here; this one has an
        /// empty default format and is not listed in All.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition InvalidCategory = new ErrorMessageDefinition { Id = "InvalidCategory", DefaultMessageFormat = "" };
        /// <summary>
        /// Takes one placeholder, {category}, for the category that was combined with others.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition ExclusiveCategory = new ErrorMessageDefinition { Id = "ExclusiveCategory", DefaultMessageFormat = "Category {category} cannot be used together with other categories" };
        /// <summary>
        /// Uses {answer} and {maximumDigits}; the second name differs from the {maximum} used by
        /// several other messages.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition TooManyDigitsFraction = new ErrorMessageDefinition { Id = "TooManyDigitsFraction", DefaultMessageFormat = "Answer {answer} has too many fractional digits, maximum is {maximumDigits}" };
        /// <summary>
        /// Uses {answer} and {numberOfCharacters}, which is the length limit.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition AnswerTooLong = new ErrorMessageDefinition { Id = "AnswerTooLong", DefaultMessageFormat = "Answer {answer} is too long, maximum is {numberOfCharacters}" };
        /// <summary>
        /// Only {answer} is needed, since this message states no limit.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition MustBeNumeric = new ErrorMessageDefinition { Id = "MustBeNumeric", DefaultMessageFormat = "Answer {answer} must be numeric" };
        /// <summary>
        /// Here {maximum} is the numeric upper bound; TooManyDigitsInIntegerPart and TooManyAnswers
        /// use the same placeholder name for a count instead.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition MoreThanMaximum = new ErrorMessageDefinition { Id = "MoreThanMaximum", DefaultMessageFormat = "Answer {answer} is too big, maximum is {maximum}" };
        /// <summary>
        /// Here {minimum} is the numeric lower bound; TooFewAnswers reuses the name for a number of
        /// answers.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition LessThanMinimum = new ErrorMessageDefinition { Id = "LessThanMinimum", DefaultMessageFormat = "Answer {answer} is too small, minimum is {minimum}" };
        /// <summary>
        /// Shares {maximum} with MoreThanMaximum, but here it stands for a number of digits.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition TooManyDigitsInIntegerPart = new ErrorMessageDefinition { Id = "TooManyDigitsInIntegerPart", DefaultMessageFormat = "Answer {answer} has too many digits, maximum is {maximum}" };
        /// <summary>
        /// {range} is one value that carries both bounds, rather than separate minimum and maximum
        /// placeholders.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition NotInRange = new ErrorMessageDefinition { Id = "NotInRange", DefaultMessageFormat = "Answer {answer} is not in the permitted range, permitted range is {range}" };
        /// <summary>
        /// Has no placeholders, unlike CategoryAnswerRequired and ItemAnswerRequired, which name
        /// the unanswered part.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition AnswerRequired = new ErrorMessageDefinition { Id = "AnswerRequired", DefaultMessageFormat = "An answer is required" };
        /// <summary>
        /// {category} names the category that still lacks an answer.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition CategoryAnswerRequired = new ErrorMessageDefinition { Id = "CategoryAnswerRequired", DefaultMessageFormat = "Please specify an answer for {category}" };
        /// <summary>
        /// {item} names the item that still lacks an answer.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition ItemAnswerRequired = new ErrorMessageDefinition { Id = "ItemAnswerRequired", DefaultMessageFormat = "Please specify an answer for {item}" };
        /// <summary>
        /// Here {maximum} counts answers rather than bounding a numeric value.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition TooManyAnswers = new ErrorMessageDefinition { Id = "TooManyAnswers", DefaultMessageFormat = "Too many answers, maximum is {maximum}" };
        /// <summary>
        /// Here {minimum} counts the answers still needed.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition TooFewAnswers = new ErrorMessageDefinition { Id = "TooFewAnswers", DefaultMessageFormat = "Too few answers, minimum is {minimum}" };
        /// <summary>
        /// Neither this message nor the next one takes a placeholder.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition InterviewButtonUnavailable = new ErrorMessageDefinition { Id = "InterviewButtonUnavailable", DefaultMessageFormat = "Interview button is not available" };
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition DoNotUseBrowserButtonToNavigate = new ErrorMessageDefinition { Id = "DoNotUseBrowserButtonToNavigate", DefaultMessageFormat = "Do not use browser navigation buttons, use interview buttons instead" };
        /// <summary>
        /// {item} sits inside escaped double quotes, so the default text shows the item name in
        /// quotes.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly ErrorMessageDefinition DoNotUseButtonWithOtherAnswer = new ErrorMessageDefinition { Id = "DoNotUseButtonWithOtherAnswer", DefaultMessageFormat = "The answer \"{item}\" cannot be used in conjunction with other answers" };
        #endregion

        /// <summary>
        /// Holds 16 of the 17 definitions in declaration order, leaving out InvalidCategory. It
        /// must stay below them because static readonly fields are initialized in textual order;
        /// moved above, the array would hold nulls.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly IEnumerable<ErrorMessageDefinition> All = new ErrorMessageDefinition[]
        {
            ExclusiveCategory,
            TooManyDigitsFraction,
            AnswerTooLong,
            MustBeNumeric,
            MoreThanMaximum,
            LessThanMinimum,
            TooManyDigitsInIntegerPart,
            NotInRange,
            AnswerRequired,
            CategoryAnswerRequired,
            ItemAnswerRequired,
            TooManyAnswers,
            TooFewAnswers,
            InterviewButtonUnavailable,
            DoNotUseBrowserButtonToNavigate,
            DoNotUseButtonWithOtherAnswer
        };
    }
}
