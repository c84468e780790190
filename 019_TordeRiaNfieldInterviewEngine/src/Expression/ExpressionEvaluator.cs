/*
 * Sends each expression argument to the evaluator registered for its argument type. The
 * constructor scans this assembly for classes marked with EvaluatorDefinitionAttribute. It binds
 * each class once as a singleton in the dependency resolver and stores, for each argument type, a
 * callback that resolves that class. EvaluateExpression takes the next argument from an enumerator
 * and passes the same enumerator on, so an evaluator may read further arguments or call back in
 * for nested ones. EvaluateArgument wraps a single argument in such an enumerator.
 */
using System;
using System.Collections.Generic;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Reflection;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [Binding(typeof (IExpressionEvaluator), Behavior = BindingBehavior.Singleton)]
    internal class ExpressionEvaluator : IExpressionEvaluator
    {
        #region Constructors and Destructors

        public ExpressionEvaluator(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner)
        {
            _evaluators = new Dictionary<ArgumentType, FuncCallback<IEvaluator>>();
            dependencyResolver.ArgumentNotNull("dependencyResolver");
            assemblyScanner.ArgumentNotNull("assemblyScanner");
            // A class with several attributes, such as DefaultArgumentEvaluator with six, reaches
            // the callback once for each attribute. This list keeps it to a single binding.
            List<Type> registeredArgumentTypes = new List<Type>();
            assemblyScanner.ScanAllClassAttributes<EvaluatorDefinitionAttribute>(GetType().Assembly,
                                                                                 (attribute, type) =>
                                                                                 {
                                                                                     if (!registeredArgumentTypes.Contains(type))
                                                                                     {
                                                                                         dependencyResolver
                                                                                             .AddBindings(new TypeBinder(type, BindingBehavior.Singleton));
                                                                                         registeredArgumentTypes.Add(type);
                                                                                     }
                                                                                     // Dictionary.Add throws if two classes declare the
                                                                                     // same argument type, so each type has exactly one
                                                                                     // evaluator. The lambda delays resolving the
                                                                                     // evaluator until it is first needed.
                                                                                     _evaluators.Add(attribute.ArgumentType,
                                                                                                     () =>
                                                                                                     dependencyResolver
                                                                                                         .Resolve
                                                                                                         <IEvaluator>(
                                                                                                             type));
                                                                                 });
        }

        #endregion

        #region IExpressionEvaluator Members

        public IExpressionEvaluatorResult EvaluateArgument(IArgument argument,
                                                           IEvaluatorContext context,
                                                           IExpressionEvaluatorResult rightHandSide = null)
        {
            // A null argument gives an empty sequence, so the result is 0.0.
            IEnumerator<IArgument> enumerator = BuildArgumentEnumerable(argument).GetEnumerator();
            return EvaluateExpression(enumerator, context, rightHandSide);
        }

        public IExpressionEvaluatorResult EvaluateExpression(IEnumerator<IArgument> argumentEnumerator,
                                                             IEvaluatorContext context,
                                                             IExpressionEvaluatorResult rightHandSide)
        {
            argumentEnumerator.ArgumentNotNull("argumentEnumerator");

            // Only one argument is taken here; the chosen evaluator receives the enumerator and
            // decides whether to read more.
            if (argumentEnumerator.MoveNext())
            {
                IArgument argument = argumentEnumerator.Current;
                // An argument type with no registered evaluator makes the indexer throw
                // KeyNotFoundException.
                FuncCallback<IEvaluator> evaluatorCallback = _evaluators[argument.ArgumentType];
                IEvaluator evaluator = evaluatorCallback();
                return evaluator.Evaluate(argument, argumentEnumerator, context, rightHandSide);
            }
            // An exhausted enumerator yields 0.0, the same value DefaultArgumentEvaluator returns.
            return new DoubleExpressionEvaluatorResult(0.0);
        }

        #endregion

        /// <summary>
        /// Because this is an iterator method, the null check runs when the enumerator is first
        /// moved, not at the call.
        /// </summary>
        private static IEnumerable<IArgument> BuildArgumentEnumerable(IArgument argument)
        {
            if (argument != null)
            {
                yield return argument;
            }
        }

        #region Fields

        /// <summary>
        /// Maps each argument type to a callback that resolves its evaluator; the constructor's
        /// scan fills it.
        /// </summary>
        internal readonly IDictionary<ArgumentType, FuncCallback<IEvaluator>> _evaluators;

        #endregion
    }
}
