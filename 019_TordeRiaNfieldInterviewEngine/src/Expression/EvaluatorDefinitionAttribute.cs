/*
 * Marks a class as the evaluator for one argument type; a class may carry several, one for each
 * type it handles.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class EvaluatorDefinitionAttribute : Attribute
    {
        public EvaluatorDefinitionAttribute(ArgumentType argumentType)
        {
            ArgumentType = argumentType;
        }

        public ArgumentType ArgumentType { get; private set; }
    }
}
