/*
 * Base for evaluators that each handle one argument interface. The untyped IEvaluator entry point
 * checks the argument, casts it to TArgument and forwards it to the typed overload that subclasses
 * implement, so each subclass works directly with its own argument shape.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    internal abstract class EvaluatorBase<TArgument> : IEvaluator where TArgument : class, IArgument
    {
        #region Implementation of IEvaluator

        public void Evaluate(IArgument argument, Stack<IExpressionEvaluatorResult> argumentStack,
            IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(argument, "argument");
            var expressionArgument = argument as TArgument;
            // An argument of the wrong interface is rejected with its runtime type name instead of
            // being passed on as null.
            if (expressionArgument == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "Unsupported argument type: {0}", argument.GetType().Name), "argument");
            }
            Evaluate(expressionArgument, argumentStack, context);
        }

        #endregion

        protected abstract void Evaluate(TArgument argument, Stack<IExpressionEvaluatorResult> argumentStack,
            IEvaluatorContext context);
    }
}
