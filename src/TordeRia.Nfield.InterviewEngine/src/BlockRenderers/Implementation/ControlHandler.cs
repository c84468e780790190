/*
 * Decides whether a response item passes its control block and builds the matching JavaScript
 * filter. ExcludeThisItem checks whether the item's code, or for text variables its trimmed text,
 * appears in the referenced variable array or question answer, then applies the Hide or Show rule.
 * GetFilter puts the same test into a JavaScript expression using the question answer's JavaScript
 * representation. The handler is bound as a singleton for screen mode and holds only the block
 * factory between calls.
 */
namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    using System;
    using System.Globalization;
    using System.Linq;

    using TordeRia.Nfield.InterviewEngine.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.Expression;
    using TordeRia.Nfield.InterviewEngine.Extensions;
    using TordeRia.Nfield.InterviewEngine.Helpers;
    using TordeRia.Nfield.InterviewEngine.InterviewExecution;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

    [EngineMode(EngineMode.Screen)]
    [Binding(typeof(IControlHandler), Behavior = BindingBehavior.Singleton)]
    internal class ControlHandler : IControlHandler
    {
        private readonly IDynamicBlockFactory _dynamicBlockFactory;

        public ControlHandler(IDynamicBlockFactory dynamicBlockFactory)
        {
            Ensure.ArgumentNotNull(dynamicBlockFactory, nameof(dynamicBlockFactory));

            _dynamicBlockFactory = dynamicBlockFactory;
        }

        /// <summary>
        /// A missing holder, a missing control or the Default control type always gives Include,
        /// before any answer is read.
        /// </summary>
        public ControlItemType ExcludeThisItem(IExecutionContext context, IControlBlockHolder controlHolder, IResponseBlock responseBlock, int responseCode)
        {
            if (controlHolder == null)
            {
                return ControlItemType.Include;
            }

            var controlBlock = controlHolder.Control;
            if (controlBlock == null
                || controlBlock.ControlType.ControlType == ControlType.Default)
            {
                return ControlItemType.Include;
            }

            // For a variable reference, membership is checked across the variable's array; for a
            // question, it is checked in the question's answer values.
            bool contains = false;
            if (controlBlock.VariableOrQuestion.ArgumentType == ArgumentType.Variable)
            {
                var variableIndex = ((IVariableReferenceArgument)controlBlock.VariableOrQuestion).Index;
                contains = CodeIsPresentInArray(context, variableIndex, responseBlock, responseCode);
            }
            else
            {
                var evaluatorContext = context.GetExtension<IEvaluatorContext>();
                var result = evaluatorContext.GetAnswer(controlBlock.VariableOrQuestion.GetQuestionNumber(), -1);
                if (result == null)
                {
                    // Question not answered
                    return ControlItemType.Include;
                }

                // A null answer gives Include and an answer that is not defined gives Undefined,
                // so neither reaches the Hide or Show rule.
                if (!result.IsDefined)
                {
                    // Question answered but in non-specific way
                    return ControlItemType.Undefined;
                }

                // With answer values 2 and 5, code 5 is contained and code 3 is not.
                contains = result.Values.Any(a => a == responseCode);
            }

            // Hide excludes a contained item and Show excludes an item that is not contained.
            // Every other case, including any other control type, ends in Include.
            switch (controlBlock.ControlType.ControlType)
            {
                case ControlType.Hide:
                    if (contains)
                    {
                        return ControlItemType.Exclude;
                    }

                    break;
                case ControlType.Show:
                    if (!contains)
                    {
                        return ControlItemType.Exclude;
                    }

                    break;
                default:
                    break;
            }

            return ControlItemType.Include;
        }

        /// <summary>
        /// Returns null when there is no holder or control. Any control type other than Show
        /// produces the negated form, including Default.
        /// </summary>
        public string GetFilter(IControlBlockHolder controlHolder, int responseCode, IEvaluatorContext evaluatorContext)
        {
            var controlBlock = controlHolder?.Control;

            if (controlBlock == null)
            {
                return null;
            }

            var questionNumber = ((IQuestionNumberArgument)controlBlock.VariableOrQuestion).QuestionNumber;
            var result = evaluatorContext.GetAnswer(questionNumber, -1);
            if (controlBlock.ControlType.ControlType == ControlType.Show)
            {
                // Show gives the Code method applied to the answer's JavaScript representation and
                // to the DefineCodes pattern filled with responseCode.
                return string.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", JavaScriptMethods.Code, result.JavaScriptRepresentation, string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineCodes, responseCode));
            }

            // For other control types, that same Code call is wrapped in the Not method.
            return string.Format(CultureInfo.InvariantCulture, "{0}({1}({2},{3}))", JavaScriptMethods.Not, JavaScriptMethods.Code, result.JavaScriptRepresentation, string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineCodes, responseCode));
        }

        /// <summary>
        /// Array elements are read at indexes 1 through ArrayLength, so a length of 0 returns
        /// false. A text variable with a response block is compared by text. Every other case,
        /// including a text variable with no response block, is compared by parsed integer.
        /// </summary>
        private bool CodeIsPresentInArray(IExecutionContext context, int variableIndex, IResponseBlock responseBlock, int responseCode)
        {
            var evaluatorContext = context.GetExtension<IEvaluatorContext>();
            var variableDefinition = evaluatorContext.GetVariableDefinition(variableIndex);
            if (variableDefinition.VariableType == VariableType.Text && responseBlock != null)
            {
                //responseBlock contains inputItems Text, Text1, ... that could render answer
                var responseText = responseBlock.GetTrimmedText(_dynamicBlockFactory, evaluatorContext);

                for (int index = 1; index <= variableDefinition.ArrayLength; index++)
                {
                    string variableText = evaluatorContext.GetVariableValue(variableIndex, index).ToTrimmedString();
                    // The comparison is ordinal and ignores case on trimmed values, so " Red "
                    // matches "red".
                    if (variableText.Equals(responseText, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (int index = 1; index <= variableDefinition.ArrayLength; index++)
                {
                    int variableValue;
                    // Elements that do not parse as integers are skipped; for example, "3" matches
                    // code 3 and "abc" never matches.
                    if (int.TryParse(evaluatorContext.GetVariableValue(variableIndex, index).ToString(), out variableValue))
                    {
                        if (variableValue == responseCode)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
