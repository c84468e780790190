/*
 * Common base of the evaluator markers. It carries the ArgumentType that ExpressionEvaluator uses
 * as the key when it maps argument types to evaluator classes.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class EvaluatorDefinitionBaseAttribute : Attribute
    {
        public EvaluatorDefinitionBaseAttribute(ArgumentType argumentType)
        {
            ArgumentType = argumentType;
        }

        #region Properties

        public ArgumentType ArgumentType { get; private set; }

        #endregion
    }
}
