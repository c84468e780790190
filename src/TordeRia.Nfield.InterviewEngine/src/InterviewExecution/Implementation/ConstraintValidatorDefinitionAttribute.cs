/*
 * Tags a validator class with the single constraint name it handles; ConstraintContainerValidator
 * scans for this tag to register its validators and key them by name.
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

        public ConstraintName ConstraintName { get; private set; }
    }
}
