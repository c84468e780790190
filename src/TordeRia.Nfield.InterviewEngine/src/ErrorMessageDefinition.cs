/*
 * Turns InterviewError values into lightweight definitions that keep only an Id and a default
 * message format. FromInterviewError copies those two values into a new instance and maps null to
 * null. The implicit conversion operator delegates to it, so any InterviewError can be assigned or
 * cast directly to this type. The static fields and All are built once, when the class is first
 * used, from the matching InterviewError members.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Linq;

    public class ErrorMessageDefinition
    {
        /// <summary>
        /// Both setters are private, so only code inside this class, such as the object initializer
        /// in FromInterviewError, can fill Id and DefaultMessageFormat.
        /// </summary>
        public string Id { get; private set; }
        public string DefaultMessageFormat { get; private set; }

        /// <summary>
        /// Initialization from interview error
        /// </summary>
        public static ErrorMessageDefinition FromInterviewError(InterviewError error)
        {
            // A null error yields null rather than an empty definition, so callers must check the
            // result before reading Id.
            if (error != null)
            {
                return new ErrorMessageDefinition
                {
                    DefaultMessageFormat = error.DefaultMessageFormat,
                    Id = error.Id
                };
            }

            return null;
        }

        /// <summary>
        /// Because the conversion is implicit, an InterviewError can be passed wherever an
        /// ErrorMessageDefinition is expected, and each conversion creates a new instance.
        /// </summary>
        public static implicit operator ErrorMessageDefinition(InterviewError error)
        {
            return FromInterviewError(error);
        }

        /// <summary>
        /// The cast runs the implicit operator once, during type initialization. Each field
        /// therefore holds one fixed instance, and it is null if the source InterviewError member
        /// was null at that moment.
        /// </summary>
        public static readonly ErrorMessageDefinition InvalidCategory = (ErrorMessageDefinition)InterviewError.InvalidCategory;
        public static readonly ErrorMessageDefinition ExclusiveCategory = (ErrorMessageDefinition)InterviewError.ExclusiveCategory;
        public static readonly ErrorMessageDefinition TooManyDigitsFraction = (ErrorMessageDefinition)InterviewError.TooManyDigitsFraction;
        public static readonly ErrorMessageDefinition AnswerTooLong = (ErrorMessageDefinition)InterviewError.AnswerTooLong;
        public static readonly ErrorMessageDefinition MustBeNumeric = (ErrorMessageDefinition)InterviewError.MustBeNumeric;
        public static readonly ErrorMessageDefinition MoreThanMaximum = (ErrorMessageDefinition)InterviewError.MoreThanMaximum;
        public static readonly ErrorMessageDefinition LessThanMinimum = (ErrorMessageDefinition)InterviewError.LessThanMinimum;
        public static readonly ErrorMessageDefinition TooManyDigitsInIntegerPart = (ErrorMessageDefinition)InterviewError.TooManyDigitsInIntegerPart;
        public static readonly ErrorMessageDefinition NotInRange = (ErrorMessageDefinition)InterviewError.NotInRange;
        public static readonly ErrorMessageDefinition AnswerRequired = (ErrorMessageDefinition)InterviewError.AnswerRequired;
        public static readonly ErrorMessageDefinition CategoryAnswerRequired = (ErrorMessageDefinition)InterviewError.CategoryAnswerRequired;
        public static readonly ErrorMessageDefinition ItemAnswerRequired = (ErrorMessageDefinition)InterviewError.ItemAnswerRequired;
        public static readonly ErrorMessageDefinition TooManyAnswers = (ErrorMessageDefinition)InterviewError.TooManyAnswers;
        public static readonly ErrorMessageDefinition TooFewAnswers = (ErrorMessageDefinition)InterviewError.TooFewAnswers;
        public static readonly ErrorMessageDefinition InterviewButtonUnavailable = (ErrorMessageDefinition)InterviewError.InterviewButtonUnavailable;
        public static readonly ErrorMessageDefinition DoNotUseBrowserButtonToNavigate = (ErrorMessageDefinition)InterviewError.DoNotUseBrowserButtonToNavigate;
        public static readonly ErrorMessageDefinition DoNotUseButtonWithOtherAnswer = (ErrorMessageDefinition)InterviewError.DoNotUseButtonWithOtherAnswer;
        /// <summary>
        /// ToArray turns the sequence into an array once. Without it, every enumeration of All
        /// would run Select again and produce new instances that are not reference-equal to the
        /// earlier ones, since this class does not override Equals.
        /// </summary>
        public static readonly System.Collections.Generic.IEnumerable<ErrorMessageDefinition> All = InterviewError.All.Select(e => (ErrorMessageDefinition)e).ToArray();
    }
}
