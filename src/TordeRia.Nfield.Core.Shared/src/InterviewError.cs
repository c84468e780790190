/*
 * Defines the catalogue of validation and navigation errors an interview can report, each a static
 * instance whose Id is its identity and whose DefaultMessageFormat is a message template with
 * named placeholders in braces such as {answer} or {maximum}. All gathers every preset in
 * declaration order. Identity goes entirely by Id: ToString returns it, converting an error to
 * string yields it, and Equals and the == and != operators compare ids ignoring case, so an error
 * and its id string can be used interchangeably in comparisons.
 */
using System;

namespace TordeRia.Nfield
{
    public class InterviewError
    {
        /// <summary>
        /// Presets are set up through object initializers inside the class, the one place the
        /// private setters of Id and DefaultMessageFormat can be called, so outside code cannot
        /// alter them; the suppressed analysis warning concerns exposing a mutable reference type
        /// through a readonly field.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError InvalidCategory = new InterviewError
        {
            Id = "InvalidCategory",
            DefaultMessageFormat = "The chosen category is not present in the list of available categories.",
        };

        /// <summary>
        /// The {category} token is a named placeholder, not a numeric composite-format index, so
        /// passing this text straight to string.Format would throw a FormatException; the
        /// placeholder has to be replaced by name.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError ExclusiveCategory = new InterviewError
        {
            Id = "ExclusiveCategory",
            DefaultMessageFormat = "Category {category} cannot be used together with other categories",
        };

        /// <summary>
        /// Fraction and integer-part digit limits are separate errors: this one names its limit
        /// {maximumDigits}, while TooManyDigitsInIntegerPart reuses {maximum}, the same token as
        /// MoreThanMaximum.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError TooManyDigitsFraction = new InterviewError
        {
            Id = "TooManyDigitsFraction",
            DefaultMessageFormat = "Answer {answer} has too many fractional digits, maximum is {maximumDigits}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError AnswerTooLong = new InterviewError
        {
            Id = "AnswerTooLong",
            DefaultMessageFormat = "Answer {answer} is too long, maximum is {numberOfCharacters}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError MustBeNumeric = new InterviewError
        {
            Id = "MustBeNumeric",
            DefaultMessageFormat = "Answer {answer} must be numeric",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError MoreThanMaximum = new InterviewError
        {
            Id = "MoreThanMaximum",
            DefaultMessageFormat = "Answer {answer} is too big, maximum is {maximum}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError LessThanMinimum = new InterviewError
        {
            Id = "LessThanMinimum",
            DefaultMessageFormat = "Answer {answer} is too small, minimum is {minimum}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError TooManyDigitsInIntegerPart = new InterviewError
        {
            Id = "TooManyDigitsInIntegerPart",
            DefaultMessageFormat = "Answer {answer} has too many digits, maximum is {maximum}",
        };

        /// <summary>
        /// A single {range} token stands for the whole permitted range instead of separate minimum
        /// and maximum values.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError NotInRange = new InterviewError
        {
            Id = "NotInRange",
            DefaultMessageFormat = "Answer {answer} is not in the permitted range, permitted range is {range}",
        };

        /// <summary>
        /// This text has no placeholders and can be shown as is; CategoryAnswerRequired and
        /// ItemAnswerRequired below add {category} or {item} to name the part left blank.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError AnswerRequired = new InterviewError
        {
            Id = "AnswerRequired",
            DefaultMessageFormat = "An answer is required",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError CategoryAnswerRequired = new InterviewError
        {
            Id = "CategoryAnswerRequired",
            DefaultMessageFormat = "Please specify an answer for {category}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError ItemAnswerRequired = new InterviewError
        {
            Id = "ItemAnswerRequired",
            DefaultMessageFormat = "Please specify an answer for {item}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError TooManyAnswers = new InterviewError
        {
            Id = "TooManyAnswers",
            DefaultMessageFormat = "Too many answers, maximum is {maximum}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError TooFewAnswers = new InterviewError
        {
            Id = "TooFewAnswers",
            DefaultMessageFormat = "Too few answers, minimum is {minimum}",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError InterviewButtonUnavailable = new InterviewError
        {
            Id = "InterviewButtonUnavailable",
            DefaultMessageFormat = "Interview button is not available",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError DoNotUseBrowserButtonToNavigate = new InterviewError
        {
            Id = "DoNotUseBrowserButtonToNavigate",
            DefaultMessageFormat = "Do not use browser navigation buttons, use interview buttons instead",
        };

        /// <summary>
        /// The escaped double quotes put quotation marks around the {item} value in the rendered
        /// text.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewError DoNotUseButtonWithOtherAnswer = new InterviewError
        {
            Id = "DoNotUseButtonWithOtherAnswer",
            DefaultMessageFormat = "The answer \"{item}\" cannot be used in conjunction with other answers",
        };

        /// <summary>
        /// All holds the same 17 instances as the fields, in declaration order; a new preset has to
        /// be added here too, or code enumerating All will not see it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly System.Collections.Generic.IEnumerable<InterviewError> All = new[]
        {
            InvalidCategory, ExclusiveCategory, TooManyDigitsFraction,
            AnswerTooLong, MustBeNumeric, MoreThanMaximum, LessThanMinimum, TooManyDigitsInIntegerPart, NotInRange,
            AnswerRequired, CategoryAnswerRequired, ItemAnswerRequired, TooManyAnswers, TooFewAnswers,
            InterviewButtonUnavailable, DoNotUseBrowserButtonToNavigate, DoNotUseButtonWithOtherAnswer,
        };

        public static implicit operator string(InterviewError error)
        {
            // ReferenceEquals is used instead of == because == is overloaded below; a null error
            // gives an empty string, and the ?? also turns a null Id into an empty string.
            return (!Object.ReferenceEquals(error, null) ? error.ToString() : null) ?? string.Empty;
        }

        public string Id { get; private set; }

        public string DefaultMessageFormat { get; private set; }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Compares Id, ignoring case, with the ToString of whatever is passed, so the string
            // "invalidcategory" equals InvalidCategory; a null argument is never equal.
            return (obj != null) && Id.Equals(obj.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(InterviewError other)
        {
            return (other != null) && Id.Equals(other.Id, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Id;
        }

        public static bool operator ==(InterviewError @this, InterviewError other)
        {
            // Both null or the same instance are equal; a null left side with a non-null right is
            // unequal, and otherwise Equals decides, which also treats a null right side as
            // unequal. The null checks use ReferenceEquals so this operator does not call itself.
            return Object.ReferenceEquals(@this, other)
                   || (!Object.ReferenceEquals(@this, null)
                       && @this.Equals(other));
        }

        public static bool operator !=(InterviewError @this, InterviewError other)
        {
            // Defined as the exact negation of ==, so the two operators never disagree.
            return !(@this == other);
        }

        public static implicit operator InterviewError(string id)
        {
            return Find(id);
        }

        private static InterviewError Find(string id)
        {
            Unused.Parameter(id);
            return null;
        }
    }
}
