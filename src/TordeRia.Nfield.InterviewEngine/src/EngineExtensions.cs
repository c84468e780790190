using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Nfield.DataMap.EngineDataMap;
using TordeRia.Nfield.InterviewEngine.BlockRenderers;
using TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation;
using TordeRia.Nfield.InterviewEngine.Expression;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Small helpers the engine's blocks, renderers and evaluators call on values, options and
    /// blocks. They sit in the engine's root namespace so every engine file sees them.
    /// </summary>
    internal static class EngineExtensions
    {
        public static string NullIfEmpty(this string value) => string.IsNullOrEmpty(value) ? null : value;

        public static bool IsOneOf<T>(this T value, params T[] values) => values.Contains(value);

        /// <summary>True when any of the given options is set.</summary>
        public static bool HasFlags(this QuestionnaireItemOptions options, params QuestionnaireItemOptions[] flags) =>
            flags.Any(flag => (options & flag) != 0);

        public static bool Exists<T>(this T[] array, Predicate<T> match) => Array.Exists(array, match);

        public static T Find<T>(this T[] array, Predicate<T> match) => Array.Find(array, match);

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static bool IsTest(this SurveyLinkType surveyLinkType) =>
            surveyLinkType == SurveyLinkType.InternalTestId || surveyLinkType == SurveyLinkType.ExternalTestId;

        /// <summary>The navigation action written in the audit log, e.g. "Next" or "Back".</summary>
        public static string ToAuditLogNavigationAction(this InterviewButton button) => button.ToString();

        /// <summary>The value as text without surrounding white space; null gives "".</summary>
        public static string ToTrimmedString(this object value) => value?.ToString()?.Trim() ?? string.Empty;

        /// <summary>
        /// True for the interview-dependent marker of a variable, for a result or a value list that
        /// depends on the interview, and for text holding an interview-dependent dynamic text.
        /// </summary>
        public static bool IsInterviewDependent(this object value)
        {
            switch (value)
            {
                case null:
                    return false;
                case IExpressionEvaluatorResult result:
                    return result.IsInterviewDependent;
                case DynamicSimpleTextBlock dynamicText:
                    return dynamicText.IsInterviewDependent;
                case IBlock block:
                    return new BlockEvaluatorResult(block).IsInterviewDependent;
                case string _:
                    return false;
                case System.Collections.IEnumerable values:
                    return values.Cast<object>().Any(v => ReferenceEquals(v, Variable.InterviewDependentValue) || v.IsInterviewDependent());
                default:
                    return ReferenceEquals(value, Variable.InterviewDependentValue);
            }
        }

        /// <summary>The question an argument refers to, or 0 when it refers to none.</summary>
        public static int GetQuestionNumber(this IArgument argument)
        {
            switch (argument)
            {
                case IQuestionNumberArgument questionNumber:
                    return questionNumber.QuestionNumber;
                case IQuestionFormItemArgument formItem:
                    return formItem.QuestionReference.GetQuestionNumber();
                case IIdArgument id:
                    return id.GetQuestionNumber();
                default:
                    return 0;
            }
        }

        public static bool IsArray(this IVariableDefinition variable) => variable.ArrayLength > 0;

        /// <summary>The value a variable starts with: 0 for numbers, "" for text.</summary>
        public static object DefaultValue(this IVariableDefinition variable) =>
            variable.VariableType == QuickCode.VariableType.Text ? (object)string.Empty : 0d;

        /// <summary>A block's identity within the loaded questionnaire.</summary>
        public static string UniqueId(this IBlock block) => block.ExecutionId.ToString(CultureInfo.InvariantCulture);

        /// <summary>The line a question is reported at in the data map.</summary>
        public static int DataMapLineNumber(this IQuestionBlock questionBlock, IExecutionContext context) => questionBlock.LineNumber;

        /// <summary>
        /// The last change recorded for the question's answer on the current screen, or null when
        /// the question has no answer change there yet.
        /// </summary>
        public static IChange LastActiveChange(this IQuestionBlock questionBlock, IExecutionContext context)
        {
            var position = context.GetExtension<IPosition>();
            var change = position?.Current?.ChangeHistory?.LastActiveChange();
            return change is QuestionDataChange ? change : null;
        }

        /// <summary>The category's text as shown, without surrounding white space.</summary>
        public static string GetTrimmedText(this IResponseBlock responseBlock, IDynamicBlockFactory dynamicBlockFactory, IEvaluatorContext context)
        {
            var text = dynamicBlockFactory.CreateCopyOfCategoryText(responseBlock, context);
            return new BlockEvaluatorResult(text).ToString().Trim();
        }

        /// <summary>The category's text as a table label (line feeds and runs of spaces collapsed), or null.</summary>
        public static string GetTableLabel(this IResponseBlock responseBlock, IEvaluatorContext context, IExpressionEvaluator expressionEvaluator)
        {
            if (responseBlock?.DisplayText == null)
                return null;
            var result = expressionEvaluator.EvaluateArgument(new TextBlockArgument { TextBlock = responseBlock.DisplayText }, context);
            return result.ToString().RemoveLineFeedsAndMultipleSpaces().NullIfEmpty();
        }

        public static string GetTableProperties(this IResponseBlock responseBlock) => responseBlock?.Properties?.ToString().NullIfEmpty();

        public static string GetTableIterationId(this IResponseBlock responseBlock) => responseBlock?.Id;

        /// <summary>
        /// True when a category list filter leaves the category out: a property filter whose value
        /// the category's properties do not have, or a filter expression that is false for it.
        /// </summary>
        public static bool ShouldExcludeCategory(this IResponseBlock responseBlock, IExpressionEvaluator expressionEvaluator, IFilterHelper filterHelper, IEvaluatorContext context)
        {
            foreach (var filter in filterHelper.Filters)
            {
                var value = responseBlock.Properties?.GetValueByKey(filter.Key) ?? string.Empty;
                if (!string.Equals(value, filter.Value, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            if (filterHelper.ListFilterArgument != null)
            {
                var result = expressionEvaluator.EvaluateExpression(filterHelper.ListFilterArgument, context);
                if (!result.IsInterviewDependent && !result.ToBoolean())
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Turns a condition into the filter the data map records for the questions under it: no
    /// filter when it is always true, the false filter when it is always false, otherwise the
    /// condition's script form.
    /// </summary>
    internal static class ExpressionExtensions
    {
        public static readonly byte[] FalseFilter = Encoding.UTF8.GetBytes("false");

        public static (byte[] filter, bool ignoreFilter) ConvertExpression(this IArgument condition, IExpressionEvaluator expressionEvaluator, IEvaluatorContext context)
        {
            var result = expressionEvaluator.EvaluateArgument(condition, context);
            if (!result.IsInterviewDependent)
            {
                return result.ToBoolean() ? (new byte[0], true) : (FalseFilter, false);
            }

            try
            {
                return (Encoding.UTF8.GetBytes(result.JavaScriptRepresentation ?? string.Empty), false);
            }
            catch (NotSupportedException)
            {
                // A result without a script form cannot be written as a filter.
                return (new byte[0], true);
            }
        }
    }

    /// <summary>The counters of IInterviewingMetrics, named in the errors thrown when a limit is passed.</summary>
    internal enum InterviewingMetricCounters
    {
        BlockExecutionCount,
        ExpensiveBlockExecutionCount,
        DeserializationSize,
        StateRetrievalTime,
        ExpressionInstructionCount,
        InterviewStateSize,
        SerializationSize,
        SurveyMemorySize
    }
}
