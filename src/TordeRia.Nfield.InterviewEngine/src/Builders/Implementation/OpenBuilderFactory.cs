/*
 * Creates Open item builders from the injected delegate. It copies the answer, id and segment
 * builder into each one and derives the display hint from the question type. Only Open, Number,
 * Alpha and Line question types are accepted. Any other type throws ArgumentException before the
 * builder's id or segment builder is set.
 */
using System;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(IOpenBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class OpenBuilderFactory : IOpenBuilderFactory
    {
        private readonly Func<OpenBuilder> _factory;

        public OpenBuilderFactory(Func<OpenBuilder> factory)
        {
            Ensure.ArgumentNotNull(factory, "factory");
            _factory = factory;
        }

        #region IOpenBuilderFactory Members

        public IOpenBuilder CreateOpenBuilder(ISegmentBuilder segmentBuilder, string id, string answer, QuickCodeQuestionType questionType)
        {
            var builder = _factory.Invoke();
            builder.Answer = answer;
            // The hint is computed after the answer is set but before the id, so an invalid
            // question type raises ArgumentException on a partly configured builder that is never
            // returned.
            builder.DisplayHint = GetDisplayHint(questionType);
            builder.Id = id;
            builder.SegmentBuilder = segmentBuilder;
            return builder;
        }

        #endregion

        private static string GetDisplayHint(QuickCodeQuestionType questionType)
        {
            // Open maps to "textarea", Number and Alpha both map to "inputtext", and Line maps to
            // "line".
            switch (questionType)
            {
                case QuickCodeQuestionType.Open:
                    return "textarea";
                case QuickCodeQuestionType.Number:
                case QuickCodeQuestionType.Alpha:
                    return "inputtext";
                case QuickCodeQuestionType.Line:
                    return "line";
                default:
                    throw new ArgumentException("Illegal question type", "questionType");
            }
        }
    }
}
