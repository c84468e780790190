/*
 * Maps each constraint name to a validator class found by scanning this assembly for
 * ConstraintValidatorDefinitionAttribute. It then checks a container's constraints one by one with
 * those validators. Validators are bound in the dependency resolver as singletons and resolved
 * through the stored callbacks when first needed. A constraint whose name has no validator passes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Reflection;
using TordeRia.DependencyInjection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IConstraintContainerValidator), Behavior = BindingBehavior.Singleton)]
    internal class ConstraintContainerValidator : IConstraintContainerValidator
    {
        internal readonly IDictionary<ConstraintName, FuncCallback<IConstraintValidator>> _validators;

        public ConstraintContainerValidator(IDependencyResolver dependencyResolver, IAssemblyScanner assemblyScanner)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            Ensure.ArgumentNotNull(assemblyScanner, "assemblyScanner");

            _validators = new Dictionary<ConstraintName, FuncCallback<IConstraintValidator>>();
            // Use reflection to identify all IConstraintValidator implementations and store them in resolver
            assemblyScanner.ScanAllClassAttributes<ConstraintValidatorDefinitionAttribute>(GetType().Assembly,
                (attribute, type) =>
                    {
                        dependencyResolver.AddBindings(new TypeBinder(type, BindingBehavior.Singleton));
                        // Dictionary.Add throws when two classes carry the same constraint name,
                        // which stops construction.
                        _validators.Add(attribute.ConstraintName, () => dependencyResolver.Resolve<IConstraintValidator>(type));
                    });
        }

        public bool ValidateConstraints(InterviewData interviewData, IConstraintContainer constraintContainer, ISegmentBuilder segmentBuilder, ILocalizationProvider localizationProvider)
        {
            if (constraintContainer == null)
            { 
                return true;
            }
            // Stops at the first failing constraint, so only that validator writes its error to
            // the segment. A null container has nothing to check and passes.
            foreach (var constraint in constraintContainer.Constraints)
            {
                if (!ValidateConstraint(interviewData, constraint, segmentBuilder, constraintContainer, localizationProvider))
                {
                    return false;
                }
            }
            return true;
        }

        private bool ValidateConstraint(InterviewData interviewData, Constraint constraint, ISegmentBuilder segmentBuilder, IConstraintContainer container, ILocalizationProvider localizationProvider)
        {
            Ensure.ArgumentNotNull(constraint, "constraint");
            // Enum.Parse is case-sensitive here and throws for a name outside ConstraintName, so
            // such a constraint makes the whole call throw instead of being skipped.
            var constraintName = (ConstraintName)Enum.Parse(typeof(ConstraintName), constraint.Name);
            if (!_validators.ContainsKey(constraintName))
            {
                return true;
            }
            IConstraintValidator validatorInstance = _validators[constraintName]();
            return validatorInstance.Validate(interviewData, segmentBuilder, constraint, container, localizationProvider);
        }
    }
}
