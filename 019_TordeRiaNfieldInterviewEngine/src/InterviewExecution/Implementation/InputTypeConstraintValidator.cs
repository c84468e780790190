/*
 * Checks that answers are numeric when the constraint names the Integer or Float question type;
 * every other type passes. On failure it writes a localized must-be-numeric error onto the
 * segment. With no container id it checks every answer; otherwise only the container's current
 * answer.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using System;

   using TordeRia.Nfield.InterviewEngine.Builders;
   using TordeRia.Nfield.InterviewEngine.QuickCode;

   [ConstraintValidatorDefinition(InterviewEngine.ConstraintName.InputType)]
   internal class InputTypeConstraintValidator : ConstraintValidatorBase
   {
      public InputTypeConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
         : base(currentAnswerHelper)
      {
      }

      public override bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
      {
         // Enum.Parse is case-sensitive here and throws ArgumentException when the constraint
         // value names no QuickCodeQuestionType.
         QuickCodeQuestionType inputType = (QuickCodeQuestionType)Enum.Parse(typeof(QuickCodeQuestionType), constraint.Value);
         switch (inputType)
         {
            case QuickCodeQuestionType.Integer:
            case QuickCodeQuestionType.Float:
               string invalidValue = null;
               if (container.Id == null)
               {
                  // The first non-numeric answer stops the loop and is reported.
                  foreach (Answer answer in interviewData.Answers)
                  {
                     if (!IsNumeric(answer.Value))
                     {
                        invalidValue = answer.Value;
                        break;
                     }
                  }
               }
               else
               {
                  string answerValue = this.CurrentAnswerHelper.FindAnswerValue(container.Id, interviewData);
                  // A missing answer counts as valid.
                  if (answerValue != null && !IsNumeric(answerValue))
                  {
                     invalidValue = answerValue;
                  }
               }

               if (invalidValue == null)
               {
                  return true;
               }

               segment.ValidationError = ValidationErrorCode.Numeric;
               segment.ValidationErrorText =
                  localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.MustBeNumeric).MessageFormat.
                     Replace("{answer}", invalidValue);
               return false;
         }

         // Every type other than Integer and Float passes.
         return true;
      }
   }
}
