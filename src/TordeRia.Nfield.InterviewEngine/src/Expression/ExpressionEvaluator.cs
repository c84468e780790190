/*
 * Evaluates expressions held as flat argument lists, stack fashion. Each argument goes in order to
 * the evaluator registered for its ArgumentType, and all of them work on one shared result stack;
 * the single result left at the end is the answer. During static initialization, every class
 * marked with EvaluatorDefinitionAttribute is bound in the resolver as a singleton. The
 * constructor then maps each marked argument type to a lazily resolved instance of its class. The
 * question-number, single-argument and array-index methods all build on EvaluateExpression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.Reflection;
using ArgumentType = TordeRia.Nfield.InterviewEngine.QuickCode.ArgumentType;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [EngineMode(EngineMode.Screen)]
    [Binding(typeof(IExpressionEvaluator), Behavior = BindingBehavior.Singleton)]
    internal class ExpressionEvaluator : IExpressionEvaluator
    {
        #region Static methods

        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            RegisterEvaluatorTypes<EvaluatorDefinitionAttribute>(dependencyResolver);
        }

        protected static void RegisterEvaluatorTypes<TAttribute>(IDependencyResolver dependencyResolver)
            where TAttribute : EvaluatorDefinitionBaseAttribute
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");

            var registeredArgumentTypes = new List<Type>();
            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<TAttribute>(
                (attribute, type) =>
                {
                    // A class that lists several argument types, such as DefaultArgumentEvaluator
                    // with seven, is reported once per attribute but bound only once.
                    if (!registeredArgumentTypes.Contains(type))
                    {
                        dependencyResolver.AddTypeBinding(type, type, BindingBehavior.Singleton, false);
                        registeredArgumentTypes.Add(type);
                    }
                });
        }

        #endregion

        /// <summary>
        /// Keyed by argument type; if two classes claim the same type, the one scanned last wins.
        /// Lazy defers resolution, so evaluators that take IExpressionEvaluator in their
        /// constructors are not requested while this instance is still being built.
        /// </summary>
        internal readonly Dictionary<ArgumentType, Lazy<IEvaluator>> _evaluators =
            new Dictionary<ArgumentType, Lazy<IEvaluator>>();

        public ExpressionEvaluator(IDependencyResolver dependencyResolver)
        {
            AddEvaluators<EvaluatorDefinitionAttribute>(dependencyResolver);
        }

        #region Implementation of IExpressionEvaluator

        public int EvaluateToQuestionNumber(IEnumerable<IArgument> expression, IEvaluatorContext context)
        {
            return EvaluateExpression(expression, context).QuestionNumber;
        }

        public IExpressionEvaluatorResult EvaluateArgument(IArgument argument, IEvaluatorContext context)
        {
            if (argument == null)
                return new DoubleExpressionEvaluatorResult(0);
            return EvaluateExpression(argument.Yield(), context);
        }

        public IExpressionEvaluatorResult EvaluateArrayIndex(IArgument arrayIndex, IEvaluatorContext context)
        {
            var expressionArgument = arrayIndex as IExpressionArgument;
            // A sub-expression that is just the integer -1 yields null instead of a result, so
            // callers must handle null.
            if (expressionArgument != null && expressionArgument.Expression.Count() == 1)
            {
                var argument = expressionArgument.Expression.First() as IIntegerArgument;
                if (argument != null && argument.Value == -1)
                    return null;
            }
            var result = EvaluateArgument(arrayIndex, context);
            // Every interview-dependent result is replaced by the one shared instance.
            if (result.IsInterviewDependent)
                return GeneralEvaluatorResult.InterviewDependentEvaluatorResult;
            return result;
        }

        public IExpressionEvaluatorResult EvaluateExpression(IEnumerable<IArgument> expression, IEvaluatorContext context)
        {
            Ensure.ArgumentNotNull(expression, "expression");

            var argumentStack = new Stack<IExpressionEvaluatorResult>();
            foreach (var argument in expression)
            {
                // An argument type with no registered evaluator throws KeyNotFoundException.
                var evaluator = _evaluators[argument.ArgumentType];

                evaluator.Value.Evaluate(argument, argumentStack, context);
            }
            // Anything other than exactly one remaining result yields zero, for example an empty
            // expression or two literals left unconsumed.
            return argumentStack.Count == 1 ? argumentStack.Pop() : new DoubleExpressionEvaluatorResult(0);
        }

        #endregion

        protected void AddEvaluators<TAttribute>(IDependencyResolver dependencyResolver)
            where TAttribute : EvaluatorDefinitionBaseAttribute
        {
            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<TAttribute>(
                (attribute, type) =>
                    _evaluators[attribute.ArgumentType] =
                        new Lazy<IEvaluator>(() => dependencyResolver.Resolve<IEvaluator>(type)));
        }
    }
}
