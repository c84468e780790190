/*
 * Writes the next local date and time from the context's date provider into a question or a
 * variable. RenderAsync dispatches on the target argument type: ids and question numbers go to a
 * question, variables go to a single slot or a whole array, and any other type throws. Numeric
 * targets receive only the year. Text targets receive one string made of date, time, UTC offset
 * and weekday number, while a whole array receives those parts as eight elements. Each write asks
 * the provider for a new item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinition(BlockType.Date)]
    internal class DateBlockRenderer : BlockRendererBase<IDateBlock>
    {
        /// <summary>
        /// Seconds are the last component and no fraction is emitted; a time of 14:07:09 formats as
        /// "1407:09".
        /// </summary>
        private const string OdinDateFormat = "yyyy/MM/dd HHmm:ss"; // Odin Expects no milliseconds ("ss")
        /// <summary>
        /// Two sections: zero and positive offsets get a "+" and negatives a "-", each padded to
        /// three digits, so 60 gives "+060", -300 gives "-300" and 0 gives "+000".
        /// </summary>
        private const string OdinUtcOffsetFormat = "+000;-000";

        private IArgumentHelper _argumentHelper;
        private IExpressionEvaluator _expressionEvaluator;

        public DateBlockRenderer(IArgumentHelper argumentHelper, IExpressionEvaluator expressionEvaluator)
        {
            _argumentHelper = argumentHelper;
            _expressionEvaluator = expressionEvaluator;
        }

        protected override Task<bool> RenderAsync(IDateBlock block, IExecutionContext context, CancellationToken cancellationToken)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            switch (block.Target.ArgumentType)
            {
                case ArgumentType.Id:
                case ArgumentType.QuestionNumber:
                    PutDateIntoQuestion(block, context);
                    break;
                case ArgumentType.Variable:
                    PutDateIntoVariable(block, context);
                    break;
                default:
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unsupported target type: {0}", block.Target.ArgumentType));
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Joins date-time, offset and weekday with single spaces, e.g. 14:07:09 on a Monday at
        /// offset 60 ends in "1407:09 +060 2".
        /// </summary>
        private static string FormatDate(LocalDateItem item) =>
            string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", item.DateTime.ToString(OdinDateFormat, CultureInfo.InvariantCulture), FormattedUtcOffset(item.OffsetInMinutes), FormattedDayOfWeek(item.DateTime));

        /// <summary>
        /// DayOfWeek counts Sunday as 0, so Sunday maps to 1 and Saturday to 7.
        /// </summary>
        private static string FormattedDayOfWeek(DateTime date) =>
            (1 + (int)date.DayOfWeek).ToString(CultureInfo.InvariantCulture);

        private void PutDateIntoQuestion(IDateBlock block, IExecutionContext context)
        {
            ILocalDateProvider localDateProvider = context.GetExtension<ILocalDateProvider>();
            IQuestionData targetQuestionData = _argumentHelper.GetOrCreateQuestionData(block, context, block.Target);
            IPosition currentPosition = context.GetExtension<IPosition>();
            IChangeHistory changeHistory = currentPosition.Current.ChangeHistory;

            // Clearing first leaves only the new value in the question.
            targetQuestionData.Clear(changeHistory);

            LocalDateItem localDateItem = localDateProvider.GenerateNextItem();

            // A numeric question gets just the year; every other data type gets the full formatted
            // string.
            if (targetQuestionData.DataType == QuestionDataType.Numeric)
            {
                targetQuestionData.SetValue(localDateItem.DateTime.Year, changeHistory);
            }
            else
            {
                string dateText = FormatDate(localDateItem);
                targetQuestionData.SetAnswerValue(dateText, changeHistory);
            }
        }

        private void PutDateIntoVariable(IDateBlock block, IExecutionContext context)
        {
            IVariableReferenceArgument argument = (IVariableReferenceArgument)block.Target;
            IVariableDefinition variableDefinition = context.Survey.Questionnaire.VariableTable[argument.Index];

            IEvaluatorContext evaluatorContext = context.GetExtension<IEvaluatorContext>();
            IExpressionEvaluatorResult evaluatorResult = _expressionEvaluator.EvaluateArgument(argument.ArrayIndex, evaluatorContext);
            // The index expression is evaluated as a double and truncated toward zero, e.g. 2.9
            // becomes 2.
            int arrayIndex = (int)evaluatorResult.ToDouble();

            ILocalDateProvider localDateProvider = context.GetExtension<ILocalDateProvider>();
            LocalDateItem localDateItem = localDateProvider.GenerateNextItem();

            // An array variable addressed at index 0 receives all parts at once; a non-array
            // variable or a nonzero index receives one value.
            if (!variableDefinition.IsArray() || arrayIndex != 0)
            {
                IVariableValuesHelper variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

                if (variableDefinition.VariableType == VariableType.Numeric)
                {
                    variableValuesHelper.SetVariableValue(argument.Index, arrayIndex, (double)localDateItem.DateTime.Year);
                }
                else
                {
                    variableValuesHelper.SetVariableValue(argument.Index, arrayIndex, FormatDate(localDateItem));
                }
            }
            else
            {
                // In DataMap mode the array is filled with Variable.InterviewDependentValues
                // instead of actual date parts.
                var values = context.EngineMode == EngineMode.DataMap
                    ? Variable.InterviewDependentValues
                    : CreateDateArray(localDateItem, variableDefinition.VariableType);

                _argumentHelper.SetVariableValue(context, argument, values);
            }
        }

        /// <summary>
        /// Element order is fixed: year, month, day, hour, minute, second, offset, weekday. Numeric
        /// arrays hold doubles and text arrays hold zero-padded strings, using the same offset and
        /// weekday helpers as FormatDate.
        /// </summary>
        private static IEnumerable<object> CreateDateArray(LocalDateItem localDateItem, VariableType variableType)
        {
            var (dateTime, offset) = localDateItem;

            if (variableType == VariableType.Numeric)
            {
                return new object[]
                       {
                           (double)dateTime.Year,
                           (double)dateTime.Month,
                           (double)dateTime.Day,
                           (double)dateTime.Hour,
                           (double)dateTime.Minute,
                           (double)dateTime.Second,
                           (double)offset,
                           (double)(1 + (int)dateTime.DayOfWeek)
                       };
            }
            else
            {
                return new string[]
                       {
                           dateTime.ToString("yyyy", CultureInfo.InvariantCulture),
                           dateTime.ToString("MM", CultureInfo.InvariantCulture),
                           dateTime.ToString("dd", CultureInfo.InvariantCulture),
                           dateTime.ToString("HH", CultureInfo.InvariantCulture),
                           dateTime.ToString("mm", CultureInfo.InvariantCulture),
                           dateTime.ToString("ss", CultureInfo.InvariantCulture),
                           FormattedUtcOffset(offset),
                           FormattedDayOfWeek(dateTime),
                       };
            }
        }

        private static string FormattedUtcOffset(int offset) =>
            offset.ToString(OdinUtcOffsetFormat, CultureInfo.InvariantCulture);
    }
}
