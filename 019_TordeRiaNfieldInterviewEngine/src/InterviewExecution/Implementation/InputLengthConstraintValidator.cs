/*
 * Rejects answers that are longer than the constraint's character limit, measured after trimming,
 * and writes a localized error onto the segment. With no container id it checks every answer;
 * otherwise only the container's current answer.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using System.Globalization;

   using TordeRia.Nfield.InterviewEngine.Builders;

   [ConstraintValidatorDefinition(InterviewEngine.ConstraintName.InputLength)]
   internal class InputLengthConstraintValidator : ConstraintValidatorBase
   {
      public InputLengthConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
         : base(currentAnswerHelper)
      {
      }

      public override bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
      {
         string invalidValue = null;

         // The limit is parsed with the invariant culture; a value that is not an integer throws
         // FormatException.
         int maxLength = int.Parse(constraint.Value, CultureInfo.InvariantCulture);
         // Without a container id, all answers are checked and the first one that is too long
         // stops the loop.
         if (container.Id == null)
         {
            foreach (Answer answer in interviewData.Answers)
            {
               // Spaces are not counted: with a limit of 3, "  ab  " passes. The reported value is
               // the untrimmed answer.
               if (answer.Value.Trim().Length > maxLength)
               {
                  invalidValue = answer.Value;
                  break;
               }
            }
         }
         else
         {
            string answerValue = this.CurrentAnswerHelper.FindAnswerValue(container.Id, interviewData);
            // A container with no answer yet passes.
            if (answerValue != null && answerValue.Trim().Length > maxLength)
            {
               invalidValue = answerValue;
            }
         }

         if (invalidValue == null)
         {
            return true;
         }

         segment.ValidationError = ValidationErrorCode.MaxLength;
         segment.ValidationErrorText =
            localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.AnswerTooLong).MessageFormat.
               Replace("{answer}", invalidValue).Replace("{numberOfCharacters}", constraint.Value);
         return false;
      }
   }
}
