/*
 * Marks a class as the validator for one ConstraintName. The constraint container validator reads
 * it while scanning the assembly, and each class may carry only one.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class ConstraintValidatorDefinitionAttribute : Attribute
    {
        public ConstraintValidatorDefinitionAttribute(ConstraintName constraintName)
        {
            ConstraintName = constraintName;
        }

        public ConstraintName ConstraintName { get; private set;}
    }
}
