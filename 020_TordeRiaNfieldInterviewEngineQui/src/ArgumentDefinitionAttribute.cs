/*
 * Marks a class as the implementation of one ArgumentType, so that ArgumentFactory's assembly scan
 * registers a creator for that type.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ArgumentDefinitionAttribute : Attribute
    {
        public ArgumentDefinitionAttribute(ArgumentType argumentType)
        {
            ArgumentType = argumentType;
        }

        public ArgumentType ArgumentType { get; private set; }
    }
}
