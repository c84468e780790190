/*
 * Marks an evaluator class with an argument type, like EvaluatorDefinitionAttribute. Either
 * attribute can be the type argument of ExpressionEvaluator's generic scanning routines.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class EvaluatorDataMapDefinitionAttribute : EvaluatorDefinitionBaseAttribute
    {
        #region .ctor

        public EvaluatorDataMapDefinitionAttribute(ArgumentType argumentType)
            : base(argumentType)
        {
        }

        #endregion
    }
}
