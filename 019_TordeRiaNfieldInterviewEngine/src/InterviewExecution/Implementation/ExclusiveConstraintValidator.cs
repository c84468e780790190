/*
 * Fails a container marked exclusive when its category is answered together with any other answer,
 * and writes a localized error into the segment.
 */
using System;
using TordeRia.Nfield.InterviewEngine.Builders;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ConstraintValidatorDefinition(ConstraintName.Exclusive)]
    internal class ExclusiveConstraintValidator : ConstraintValidatorBase
    {
        public ExclusiveConstraintValidator(ICurrentAnswerHelper currentAnswerHelper)
            :base(currentAnswerHelper)
        {
        }

        public override bool Validate(
                InterviewData interviewData,
                ISegmentBuilder segment,
                Constraint constraint,
                IConstraintContainer container,
                ILocalizationProvider localizationProvider)
        {
            // bool.Parse throws on text other than true or false. Answers are counted only when
            // the constraint is on, and more than one counted answer means the exclusive category
            // was combined with another.
            if (bool.Parse(constraint.Value) && AnswerCount(container.Id, interviewData) > 1)
            {
                segment.ValidationError = ValidationErrorCode.ExclusiveCategory;
                segment.ValidationErrorText = localizationProvider.GetLocalizedErrorMessage(ErrorMessageDefinition.ExclusiveCategory).MessageFormat.Replace("{category}", container.Id);
                return false;
            }
            return true;
        }

        private int AnswerCount(string id, InterviewData interviewData)
        {
            // Finds the answer whose value is the container's category id. If there is none, the
            // category is unused and nothing can conflict.
            string qualifiedid = CurrentAnswerHelper.AnswerValueId(id, interviewData);
            if (qualifiedid == null)
            {
                return 0;
            }
            // An id with "f" past its first character, like the "Q5f2" form ids, limits counting
            // to answers with that id before the dash; otherwise every non-open answer counts.
            if (qualifiedid.IndexOf("f", StringComparison.OrdinalIgnoreCase) > 0)
            {
                return CurrentAnswerHelper.AnswerCount(qualifiedid, interviewData, true);
            }
            else
            {
                return CurrentAnswerHelper.AnswerCount(null, interviewData, true);
            }
        }
    }
}
