/*
 * Rejects answers whose fractional part has more digits than the constraint allows and writes a
 * localized error onto the segment.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
   using TordeRia.Nfield.InterviewEngine.Builders;

   [ConstraintValidatorDefinition(InterviewEngine.ConstraintName.FractionLength)]
   internal class FractionLengthConstraintValidator : ConstraintValidatorBase
   {
      public FractionLengthConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
         : base(currentAnswerHelper)
      {
      }

      public override bool Validate(InterviewData interviewData, ISegmentBuilder segment, Constraint constraint, IConstraintContainer container, ILocalizationProvider localizationProvider)
      {
         // The base helper returns the first answer that breaks the limit, or null when all
         // answers pass.
         string violatingAnswer = this.ValidateDecimals(interviewData, segment, true, constraint, container.Id);

         if (violatingAnswer == null)
         {
            return true;
         }

         // The message placeholders are filled with the offending answer and the constraint's
         // digit limit.
         segment.ValidationError = ValidationErrorCode.Fraction;
         segment.ValidationErrorText =
            localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.TooManyDigitsFraction).MessageFormat.
               Replace("{answer}", violatingAnswer).Replace("{maximumDigits}", constraint.Value);
         return false;
      }
   }
}
