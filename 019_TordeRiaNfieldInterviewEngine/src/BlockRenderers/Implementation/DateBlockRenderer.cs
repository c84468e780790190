/*
 * Writes the interview's local date and time into the block's target, which is either a question
 * answer or a variable, depending on the target's argument type. Numeric targets receive the year
 * alone or eight numeric date parts. Text targets receive one formatted string or eight text
 * parts. Every value comes from the context's ILocalDateProvider and is formatted with the
 * invariant culture, so the output does not depend on the server's locale.
 */
using System;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    [BlockRendererDefinitionAttribute(BlockType.Date)]
    internal sealed class DateBlockRenderer : BlockRendererBase<IDateBlock>
    {
        /// <summary>
        /// Custom .NET pattern: four-digit year, then slash-separated month and day, a space, then
        /// hour and minute with no separator and a colon before seconds. For example, a time of
        /// 14:05:09 is written as "1405:09".
        /// </summary>
        private const string OdinDateFormat = "yyyy/MM/dd HHmm:ss";
        /// <summary>
        /// Two-section numeric format: positive and zero offsets get a plus sign and negative ones
        /// a minus sign, padded to three digits. For example, 60 gives "+060", 0 gives "+000" and
        /// -300 gives "-300".
        /// </summary>
        private const string OdinUtcOffsetFormat = "+000;-000";
        private readonly IArgumentHelper _argumentHelper;
        private readonly IExpressionEvaluator _expressionEvaluator;

        public DateBlockRenderer(IArgumentHelper argumentHelper, IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(argumentHelper, "argumentHelper");
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");

            _argumentHelper = argumentHelper;

           
            _expressionEvaluator = expressionEvaluator;
        }

        protected override bool Render(IDateBlock block, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(block, "block");
            Ensure.ArgumentNotNull(context, "context");

            // Only question and variable references are handled; any other target type throws
            // before anything is written.
            var argumentType = block.Target.ArgumentType;
            switch (argumentType)
            {
                case ArgumentType.QuestionReference:
                    PutDateIntoQuestion(block, context);
                    break;

                case ArgumentType.VariableReference:
                    PutDateIntoVariable(block, context);
                    break;

                default:
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unsupported target type: {0}", block.Target.ArgumentType));
            }

            // Tell the engine to try to execute the block that came after the 
            // current block when NextBlock was called. Returning true will cause NextBlock to be called again.
            return false;
        }

        /// <summary>
        /// Joins the date-time, the UTC offset and the day number with single spaces. For example,
        /// a Monday at 14:05:09 with a 60-minute offset ends in "1405:09 +060 2".
        /// </summary>
        private static string FormatDate(ILocalDateProvider localDateProvider)
        {
            DateTime date = localDateProvider.LocalDate;
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
                date.ToString(OdinDateFormat, CultureInfo.InvariantCulture),
                FormattedUtcOffset(localDateProvider),
                FormattedDayOfWeek(date));
        }

        /// <summary>
        /// DayOfWeek counts Sunday as 0, so adding one numbers the days from Sunday 1 to Saturday
        /// 7.
        /// </summary>
        private static string FormattedDayOfWeek(DateTime date)
        {
            return ((int)date.DayOfWeek + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets or creates the question's data, clears any earlier answer, and stores either the
        /// year or the full formatted string. Both steps are recorded in the current position's
        /// change history.
        /// </summary>
        private void PutDateIntoQuestion(IDateBlock block, IExecutionContext context)
        {
            var localDateProvider = context.GetExtension<ILocalDateProvider>();

            // Question target
            IQuestionData questionData = _argumentHelper.GetOrCreateQuestionData(block, context, block.Target);

            // Initialize question data
            var position = context.GetExtension<IPosition>();
            IChangeHistory changeHistory = position.Current.ChangeHistory;
            questionData.Clear(changeHistory);

            // Set answer value
            if (questionData.DataType == QuestionDataType.Numeric)
            {
              // Numeric questions keep only the year; month, day and time are dropped.
              questionData.SetValue(localDateProvider.LocalDate.Year, changeHistory);
            }
            else
            {
              string dateString = FormatDate(localDateProvider);
              questionData.SetAnswerValue(dateString, changeHistory, false);
            }
        }

        /// <summary>
        /// Finds the variable definition by table index and evaluates the array-index expression to
        /// choose between writing one element and writing the whole eight-part array.
        /// </summary>
        private void PutDateIntoVariable(IDateBlock block, IExecutionContext context)
        {
            var target = (IVariableReferenceArgument)block.Target;
            IVariableDefinition target_variableDefinition = context.Survey.Questionnaire.VariableTable[target.Index];

        
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            IExpressionEvaluatorResult indexResult = _expressionEvaluator.EvaluateArgument(target.ArrayIndex, evaluatorContext, null);
            // The cast truncates toward zero, so an index that evaluates to 2.7 addresses element
            // 2.
            var index = (int)indexResult.ToDouble();
            
            var localDateProvider = context.GetExtension<ILocalDateProvider>();
            DateTime localDate = localDateProvider.LocalDate;

            // A non-array variable (length 0) or a non-zero index gets one value at that index.
            // Only an array variable addressed at index 0 receives the eight parts from
            // CreateDateArray.
            if (target_variableDefinition.ArrayLength == 0 || index != 0)
            {
                // using an index, put a string in the array element
                var variableValuesHelper = context.GetExtension<IVariableValuesHelper>();

                if (target_variableDefinition.VariableType == VariableType.Numeric)
                {
                    variableValuesHelper.SetVariableValue(target.Index, index, (double) localDate.Year);
                }
                else
                {
                    variableValuesHelper.SetVariableValue(target.Index, index, FormatDate(localDateProvider));
                }
            }
            else
            {
                // not using an index, put an array
                var array = CreateDateArray(localDate, localDateProvider,
                                                                 target_variableDefinition.VariableType);
                _argumentHelper.SetVariableValue(context, target, array);
            }
        }

        /// <summary>
        /// The parts come in a fixed order: year, month, day, hour, minute, second, UTC offset in
        /// minutes, and day number. Numeric variables get doubles, and every other type gets
        /// strings.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<object> CreateDateArray(DateTime localDate, ILocalDateProvider localDateProvider, VariableType variableType)
        {
            if (variableType == VariableType.Numeric)
            {
                return new object[]
                        {
                            (double) localDate.Year,
                            (double) localDate.Month,
                            (double) localDate.Day,
                            (double) localDate.Hour,
                            (double) localDate.Minute,
                            (double) localDate.Second,
                            (double) localDateProvider.UtcOffsetInMinutes,
                            (double) ((int) localDate.DayOfWeek + 1)
                        };
            }

                // Fields are zero-padded to two digits, except the year, which has four. The
                // offset and the day use the same formats as the single-string form.
                return new[]
                        {
                            localDate.ToString("yyyy", CultureInfo.InvariantCulture),
                            localDate.ToString("MM", CultureInfo.InvariantCulture),
                            localDate.ToString("dd", CultureInfo.InvariantCulture),
                            localDate.ToString("HH", CultureInfo.InvariantCulture),
                            localDate.ToString("mm", CultureInfo.InvariantCulture),
                            localDate.ToString("ss", CultureInfo.InvariantCulture),
                            FormattedUtcOffset(localDateProvider),
                            FormattedDayOfWeek(localDate)
                        };
        }

        /// <summary>
        /// The offset is in minutes, so a two-hour offset prints as "+120".
        /// </summary>
        private static string FormattedUtcOffset(ILocalDateProvider localDateProvider)
        {
            return localDateProvider.UtcOffsetInMinutes.ToString(OdinUtcOffsetFormat, CultureInfo.InvariantCulture);
        }
    }
}
