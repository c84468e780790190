/*
 * Decides which screen segments and answers are visible, and filters answers against the question
 * that controls their segment. Segments are looked up in the screen builder by ID, ignoring case.
 * A segment is visible when its filter expression evaluates true and, if a question controls it,
 * when at least one of that question's codes is not excluded by the control handler. Answer codes
 * are parsed from the answer ID or value and checked the same way. Order answers have their
 * comma-separated code lists pruned down to the included codes.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Builders;
    using BlockRenderers;
    using DependencyInjection;
    using Extensions;
    using Helpers;
    using QuickCode;

    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    class RespondentAnswers : ExecutionContextExtensionBase<IRespondentAnswers>, IRespondentAnswers
    {
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IControlHandler _controlHandler;
        private readonly IBlockFinder _blockFinder;

        public RespondentAnswers(IExpressionEvaluator expressionEvaluator, IControlHandler controlHandler, IBlockFinder blockFinder)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, nameof(expressionEvaluator));
            Ensure.ArgumentNotNull(controlHandler, nameof(controlHandler));
            Ensure.ArgumentNotNull(blockFinder, nameof(blockFinder));

            _expressionEvaluator = expressionEvaluator;
            _controlHandler = controlHandler;
            _blockFinder = blockFinder;
        }

        /// <summary>
        /// It must be set before GetAnswersForSegment is called, which reads it without a null
        /// check.
        /// </summary>
        public IEnumerable<Answer> Answers { get; set; }

        public bool IsSegmentVisible(string segmentId)
        {
            var screenBuilder = ExecutionContext.GetExtension<IScreenBuilder>();
            var segment = screenBuilder.AllSegmentBuilders.FirstOrDefault(s => s.SegmentId.Equals(segmentId, StringComparison.OrdinalIgnoreCase));

            return IsSegmentVisible(segment);
        }

        /// <summary>
        /// An empty ID, or one with no "f" after its first character, counts as visible. Any other
        /// ID is checked as an answer ID through IsVisible.
        /// </summary>
        public bool IsContainerVisible(string containerId)
        {
            if (string.IsNullOrEmpty(containerId) || containerId.IndexOf("f", StringComparison.OrdinalIgnoreCase) <= 0)
            {
                return true;
            }

            return IsVisible(new Answer { AnswerId = containerId });
        }

        public IEnumerable<Answer> GetAnswersForSegment(string segmentId)
        {
            var screenBuilder = ExecutionContext.GetExtension<IScreenBuilder>();
            var segment = screenBuilder.AllSegmentBuilders.FirstOrDefault(s => s.SegmentId.Equals(segmentId, StringComparison.OrdinalIgnoreCase));
            if (segment == null)
            {
                return Enumerable.Empty<Answer>();
            }

            // When the segment has no controlling question, the answers are returned unfiltered.
            var answers = Answers.FilterForContainer(segmentId);

            if (segment.ControlledBy == null || segment.ControlledBy.Control == null)
            {
                return answers;
            }

            var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();
            // Where and Select run lazily, so the visibility checks happen only when the caller
            // enumerates the result.
            return answers
                .Where(a => IsValid(a, segment.ControlledBy, evaluatorContext))
                .Select(a => Transform(a, segment.ControlledBy, evaluatorContext));
        }

        /// <summary>
        /// An answer whose segment is not on the screen, or is hidden, is not visible. An answer in
        /// an uncontrolled segment is visible. Otherwise the result depends on the code parsed from
        /// the answer.
        /// </summary>
        public bool IsVisible(Answer answer)
        {
            var segmentId = answer.SegmentId();
            var screenBuilder = ExecutionContext.GetExtension<IScreenBuilder>();
            var segment = screenBuilder.AllSegmentBuilders.FirstOrDefault(s => s.SegmentId.Equals(segmentId, StringComparison.OrdinalIgnoreCase));
            if (segment == null)
            {
                return false;
            }

            if (!IsSegmentVisible(segment))
            {
                return false;
            }

            if (segment.ControlledBy == null || segment.ControlledBy.Control == null)
            {
                return true;
            }

            var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();
            return IsValid(answer, segment.ControlledBy, evaluatorContext);
        }

        public Answer TransformAnswer(Answer answer)
        {
            var segmentId = answer.SegmentId();
            var screenBuilder = ExecutionContext.GetExtension<IScreenBuilder>();
            // First throws InvalidOperationException when the answer's segment is not on the
            // screen, where IsVisible returns false.
            var segment = screenBuilder.AllSegmentBuilders.First(s => s.SegmentId.Equals(segmentId, StringComparison.OrdinalIgnoreCase));

            if (segment.ControlledBy == null || segment.ControlledBy.Control == null)
            {
                return answer;
            }

            var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();

            return Transform(answer, segment.ControlledBy, evaluatorContext);
        }

        public int MatrixRepetitionNumber { get; private set; }

        /// <summary>
        /// A null segment is treated as hidden.
        /// </summary>
        private bool IsSegmentVisible(ISegmentBuilder segment)
        {
            if (segment == null)
            {
                return false;
            }

            if (segment.Filter != null)
            {
                // MatrixRepetitionNumber is exposed while the filter expression is evaluated and
                // reset to 0 once evaluation returns.
                MatrixRepetitionNumber = segment.MatrixRepetitionNumber;

                var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();
                var evaluateFilter = _expressionEvaluator.EvaluateArgument(segment.Filter, evaluatorContext);

                MatrixRepetitionNumber = 0;

                if (!evaluateFilter.ToBoolean())
                {
                    return false;
                }
            }

            // A controlled segment is shown only if at least one of its controlling question's
            // codes survives.
            return segment.ControlledBy == null ||
                   segment.ControlledBy.Control == null ||
                   HasVisibleAnswers(segment);
        }

        /// <summary>
        /// For a Codes question, a category whose options pass the HasFlags check for NoHide and
        /// NoControl is always visible. Any other code is visible unless the control handler
        /// returns Exclude.
        /// </summary>
        private bool CodeIsVisible(IControlBlockHolder controlBlock, int code, IEvaluatorContext evaluatorContext)
        {
            IResponseBlock responseBlock = null;
            var question = controlBlock as IQuestionBlock;

            if (question.QuestionType == QuickCodeQuestionType.Codes)
            {
                var candidate = evaluatorContext.FindCategory(question.QuestionNumber, code);
                if (candidate != null)
                {
                    responseBlock = candidate.BaseResponseBlock;
                    if (responseBlock.Options.HasFlags(QuestionnaireItemOptions.NoHide, QuestionnaireItemOptions.NoControl))
                    {
                        return true;
                    }
                }
            }

            return _controlHandler.ExcludeThisItem(ExecutionContext, controlBlock, responseBlock, code) != ControlItemType.Exclude;
        }

        /// <summary>
        /// A control block that is not a question counts as visible. Otherwise the loop stops at
        /// the first visible code, and a question with no codes makes the segment hidden.
        /// </summary>
        private bool HasVisibleAnswers(ISegmentBuilder segment)
        {
            var controlBlock = segment.ControlledBy as IQuestionBlock;
            if (controlBlock == null)
            {
                return true;
            }

            var evaluatorContext = ExecutionContext.GetExtension<IEvaluatorContext>();
            foreach (var code in GetQuestionCodes(evaluatorContext, controlBlock))
            {
                if (CodeIsVisible(segment.ControlledBy, code, evaluatorContext))
                {
                    return true;
                }
            }

            return false;
        }

        private static IEnumerable<int> GetQuestionCodes(IEvaluatorContext evaluatorContext, IQuestionBlock question)
        {
            // Form questions are checked by form item number; all other question types are checked
            // by category response code.
            return question.QuestionType != QuickCodeQuestionType.Form
                       ? evaluatorContext.AllCategories(question.QuestionNumber, true).Select(r => r.ResponseCode)
                       : evaluatorContext.AllFormItemNumbers(question.QuestionNumber);
        }

        private bool IsValid(Answer answer, IControlBlockHolder controlBlock, IEvaluatorContext evaluatorContext)
        {
            // Button answers are never filtered out. Order answers are filtered only when their
            // controlling block is a Form question.
            if (answer.IsButtonAnswer())
            {
                return true;
            }

            if (answer.IsOrderAnswer())
            {
                var question = controlBlock as IQuestionBlock;
                if (question == null || question.QuestionType != QuickCodeQuestionType.Form)
                {
                    return true;
                }
            }
                
            string stringCode;

            // Examples of code extraction: "q1f12-3" yields "12"; "q1-7-2" and "q1-7" both yield
            // "7". Without "f" or a dash in the ID, the value is used: "x-5" yields "5" and "5"
            // stays "5".
            var index = answer.AnswerId.IndexOf("f", StringComparison.OrdinalIgnoreCase);
            if (index > 0)
            {
                stringCode = answer.AnswerId.Substring(index + 1);
                var dash = stringCode.IndexOf('-');
                if (dash > 0)
                {
                    stringCode = stringCode.Substring(0, dash);
                }
            }
            else
            {
                var index1 = answer.AnswerId.IndexOf('-');
                if (index1 > 0)
                {
                    index1++;
                    var index2 = answer.AnswerId.IndexOf('-', index1);
                    if (index2 > index1)
                    {
                        stringCode = answer.AnswerId.Substring(index1, index2 - index1);
                    }
                    else
                    {
                        stringCode = answer.AnswerId.Substring(index1);
                    }
                }
                else
                {
                    index1 = answer.Value.IndexOf('-');
                    if (index1 > 0)
                    {
                        stringCode = answer.Value.Substring(index1 + 1);
                    }
                    else
                    {
                        stringCode = answer.Value;
                    }
                }
            }

            int code;
            // An answer whose code does not parse as an integer is kept.
            if (!int.TryParse(stringCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
            {
                return true;
            }

            return IncludeThisItem(controlBlock, code, evaluatorContext);
        }

        private bool IncludeThisItem(IControlBlockHolder controlBlock, int codeId, IEvaluatorContext evaluatorContext)
        {
            var question = controlBlock as IQuestionBlock;
            if (question != null)
            {
                // A form item number is mapped to its category number before the visibility check,
                // so the control applies to categories.
                if (question.QuestionType == QuickCodeQuestionType.Form)
                {
                    var item = _blockFinder.FindQuestionFormItem(question, question.QuestionNumber, codeId) as IFormItemBlock;
                    codeId = item.ItemDefinition.CategoryNumber;
                }
                return CodeIsVisible(controlBlock, codeId, evaluatorContext);
            }

            // Non-question control blocks go straight to the control handler with no response
            // block.
            return _controlHandler.ExcludeThisItem(ExecutionContext, controlBlock, (IResponseBlock)null, codeId) != ControlItemType.Exclude;
        }

        private Answer Transform(Answer answer, IControlBlockHolder controlBlock, IEvaluatorContext evaluatorContext)
        {
            // Only non-empty order answers under a non-Form control are pruned. For example,
            // "1,2,3" with code 2 excluded becomes "1,3".
            if (!answer.IsOrderAnswer() || string.IsNullOrEmpty(answer.Value))
            {
                return answer;
            }

            var question = controlBlock as IQuestionBlock;
            if (question != null && question.QuestionType == QuickCodeQuestionType.Form)
            {
                return answer;
            }

            var codes = answer.Value.Split(',');
            // int.Parse throws if any entry in the list is not an integer.
            var value = string.Join(",", codes.Where(c => IncludeThisItem(controlBlock, int.Parse(c, CultureInfo.InvariantCulture), evaluatorContext)));
            // A new Answer is returned that carries only the ID and the pruned value.
            return new Answer { AnswerId = answer.AnswerId, Value = value };
        }
    }
}
