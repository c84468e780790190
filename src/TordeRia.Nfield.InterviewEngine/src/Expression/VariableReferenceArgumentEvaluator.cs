/*
 * Pushes the value of a referenced variable onto the evaluation stack. For an array the index
 * comes from the argument's own index expression or else from the top of the stack. A known index
 * selects one element. An index that is neither defined nor interview dependent produces a
 * JavaScript array literal of all elements indexed at runtime. Values become numeric, block or
 * string results. While a data map is generated, interview-dependent or tracked variables become
 * placeholder text.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    ///<summary>Evaluates variable reference arguments.</summary>
    [EvaluatorDefinition(ArgumentType.Variable)]
    internal class VariableReferenceArgumentEvaluator : EvaluatorBase<IVariableReferenceArgument>
    {
        private readonly IExpressionEvaluator _expressionEvaluator;

        ///<summary>Constructs an instance of <see cref="VariableReferenceArgumentEvaluator"/>.</summary>
        public VariableReferenceArgumentEvaluator(IExpressionEvaluator expressionEvaluator)
        {
            Ensure.ArgumentNotNull(expressionEvaluator, "expressionEvaluator");

            _expressionEvaluator = expressionEvaluator;
        }

        protected override void Evaluate(IVariableReferenceArgument argument, Stack<IExpressionEvaluatorResult> argumentStack, IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(argument, "argument");
            Ensure.ArgumentNotNull(context, "context");

            var variableDefinition = context.GetVariableDefinition(argument.Index);

            var variableIndex = 0;
            if (variableDefinition.IsArray())
            {
                // With no index expression, the index was evaluated earlier and sits on top of the
                // stack.
                IExpressionEvaluatorResult arrayResult = argument.ArrayIndex == null ? argumentStack.Pop() : _expressionEvaluator.EvaluateArrayIndex(argument.ArrayIndex, context);

                if (!arrayResult.IsDefined && !arrayResult.IsInterviewDependent)
                {
                    var arrayConversion = new StringBuilder();
                    arrayConversion.Append('[');

                    // Elements are numbered from 1 to ArrayLength inclusive.
                    for (var i = 1; i <= variableDefinition.ArrayLength; i++)
                    {
                        if (i > 1)
                        {
                            arrayConversion.Append(',');
                        }
                        var value = context.GetVariableValue(argument.Index, i);
                        var resultValue = ValueAsExpressionEvaluatorResult(variableDefinition, value, context);
                        arrayConversion.Append(resultValue.JavaScriptRepresentation);
                    }

                    var defineNumber = string.Format(CultureInfo.InvariantCulture, JavaScriptMethods.DefineNumber, 1);
                    // The 1-based runtime index minus one selects the 0-based element: an array of
                    // length 3 yields its three element representations between brackets, then an
                    // indexer calling the subtract method on the index and the number 1.
                    arrayConversion.AppendFormat(CultureInfo.InvariantCulture, "][{0}({1},{2})]", JavaScriptMethods.Subtract, arrayResult.JavaScriptRepresentation, defineNumber);

                    argumentStack.Push(new GeneralEvaluatorResult(arrayConversion.ToString()));

                    return;
                }

                // The cast truncates toward zero, so 2.7 selects element 2.
                variableIndex = (int)arrayResult.ToDouble();

                if (variableIndex <= 0)
                {
                    // A zero or negative index becomes element 1 for a data map and otherwise
                    // ArrayLength + 1, so a length-5 array gives 6.
                    variableIndex = (context.IsGeneratingDataMap)
                                    ? 1
                                    : (variableDefinition.ArrayLength + 1);
                }
            }

            // Non-array variables are read at index 0.
            var value2 = context.GetVariableValue(argument.Index, variableIndex);
            var result = ValueAsExpressionEvaluatorResult(variableDefinition, value2, context);
            argumentStack.Push(result);
        }

        private static IExpressionEvaluatorResult ValueAsExpressionEvaluatorResult(IVariableDefinition variableDefinition, object value, IEvaluatorContext context)
        {
            IExpressionEvaluatorResult result;

            // A value is replaced by a placeholder only when generating a data map and the value
            // is interview dependent or the variable is tracked.
            if (context.IsGeneratingDataMap && (value.IsInterviewDependent() || context.IsTracked(variableDefinition.Name)))
            {
                var replacement = "<" + variableDefinition.Name + ">";

                // In button scope numeric variables become "0" and text variables "<?>"; other
                // types keep the <Name> form.
                if (context.HasMode(Builders.DataMap.DataMapBuilderMode.ButtonScope))
                {
                    if (variableDefinition.VariableType == VariableType.Numeric)
                    {
                        replacement = "0";
                    }
                    else if (variableDefinition.VariableType == VariableType.Text)
                    {
                        replacement = "<?>";
                    }
                }

                result = StringExpressionEvaluatorResult.CreateInterviewDependentEvaluatorResult(replacement);
            }
            else
            {
                if (variableDefinition.VariableType == VariableType.Numeric)
                {
                    // Unboxing requires a boxed double; any other boxed type throws
                    // InvalidCastException.
                    result = new DoubleExpressionEvaluatorResult((double)value);
                }
                else
                {
                    IBlock block = value as IBlock;
                    if (block != null)
                    {
                        result = new BlockEvaluatorResult(block);
                    }
                    else
                    {
                        // A null non-numeric value becomes an empty string.
                        var stringResult = value != null ? value.ToString() : string.Empty;
                        result = new StringExpressionEvaluatorResult(stringResult);
                    }
                }
            }

            return result;
        }
    }
}
