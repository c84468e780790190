/*
 * Declares shared helpers for script arguments. They write values into arguments and variables
 * from a number, another argument, one object or many objects. They fetch question data for a
 * question argument and read an argument as codes, text or a rounded integer.
 */
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using System;
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.BlockRenderers.Implementation
{
    internal interface IArgumentHelper
    {
        void SetArgumentValue(IBlock block, IExecutionContext context, IArgument argument, double value);

        void SetVariableValue(IExecutionContext context, IVariableReferenceArgument argument, IArgument value);

        void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, IEnumerable<Object> values);
        void SetVariableValue(IExecutionContext context, IVariableReferenceArgument variable, Object value);

        IQuestionData GetQuestionData(IBlock block, IExecutionContext context, IArgument question);

        IQuestionData GetOrCreateQuestionData(IBlock block, IExecutionContext context, IArgument question);
       
        /// <summary>
        /// The caller supplies idToCode, which maps a string id to an integer code. The result is a
        /// sequence of integer codes.
        /// </summary>
        IEnumerable<int> GetArgumentCodes(IBlock block, IExecutionContext context, IArgument argument, Func<String, int> idToCode);

        /// <summary>
        /// This getter, the rounded integer getter and the text getter take only an evaluator
        /// context and the argument, not a block and execution context.
        /// </summary>
        String GetArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument);

        int GetRoundedIntegerArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument);
       
        string GetTextArgumentValue(IEvaluatorContext evaluatorContext, IArgument argument);

        IQuestionData GetUseButtonQuestionData(IBlock block, IExecutionContext context, IArgument argument);
    }
}
