/*
 * Reads and writes the values of QuickCode arguments in an execution context: it sets argument and
 * variable values, gets or creates question data and the codes of an argument, and reads arguments
 * as plain or text strings.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal interface IArgumentHelper
    {
        /// <summary>
        /// Assigns a numeric value to whatever the argument refers to, relative to the given block.
        /// </summary>
        void SetArgumentValue(IBlock block, IExecutionContext context, IArgument argument, double value);

        void SetVariableValue(IExecutionContext context, IVariableReferenceArgument argument, IArgument value);

        /// <summary>
        /// This overload assigns a sequence of values rather than a single argument value.
        /// </summary>
        void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, IEnumerable<object> values);

        IQuestionData GetQuestionData(IBlock block, IExecutionContext context, IQuestionNumberArgument question);

        /// <summary>
        /// Accepts any argument, whereas GetQuestionData takes only a question number argument.
        /// </summary>
        IQuestionData GetOrCreateQuestionData(IBlock block, IExecutionContext context, IArgument question);

        IEnumerable<int> GetArgumentCodes(IBlock block, IExecutionContext context, IArgument argument);

        string GetArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument);
        string GetTextArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument);
    }
}
