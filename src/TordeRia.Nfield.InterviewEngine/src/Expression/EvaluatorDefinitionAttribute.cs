/*
 * Class marker that ExpressionEvaluator scans for, mapping each listed argument type to the marked
 * evaluator. A class may carry several.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class EvaluatorDefinitionAttribute : EvaluatorDefinitionBaseAttribute
    {
        #region .ctor

        public EvaluatorDefinitionAttribute(ArgumentType argumentType) : base(argumentType) {}

        #endregion
    }
}
