/*
 * Checks a container's constraints against a set of answers by sending each constraint to the
 * validator registered for its name. Classes carrying ConstraintValidatorDefinitionAttribute are
 * found by class scanning twice: the static Init binds each to itself as a singleton, and the
 * constructor resolves the same classes into a name-keyed map. ValidateConstraints walks the
 * constraints in order and returns the first result that is not Valid; a null container counts as
 * Valid.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.Reflection;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof (IConstraintContainerValidator), Behavior = BindingBehavior.Singleton)]
    internal class ConstraintContainerValidator : IConstraintContainerValidator
    {
        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
                
            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<ConstraintValidatorDefinitionAttribute>(
                (attribute, type) =>
                {
                    dependencyResolver.AddTypeBinding(type, type, BindingBehavior.Singleton, false);
                });
        }
        internal readonly IDictionary<ConstraintName, IConstraintValidator> Validators = new Dictionary<ConstraintName, IConstraintValidator>();

        public ConstraintContainerValidator(IDependencyResolver dependencyResolver)
        {
            var scanner = new ClassScanner();
            scanner.ScanAllClassAttributes<ConstraintValidatorDefinitionAttribute>(
                (attribute, type) =>
                {
                    // Dictionary.Add throws if two scanned classes declare the same
                    // ConstraintName, so construction fails rather than one validator replacing
                    // the other.
                    Validators.Add(attribute.ConstraintName, dependencyResolver.Resolve<IConstraintValidator>(type));
                });
        }

        public ConstraintValidatorResult ValidateConstraints(
            IEnumerable<Answer> answers, 
            IConstraintContainer constraintContainer, 
            ISegmentBuilder segmentBuilder,
            ILocalizationProvider localizationProvider)
        {
            if (constraintContainer == null)
            {
                return ConstraintValidatorResult.Valid;
            }

            // With constraints A, B and C, if B fails then C is never validated and B's result is
            // returned; an empty list yields Valid.
            foreach (var constraint in constraintContainer.Constraints)
            {
                var constraintResult = ValidateConstraint(answers, constraint, segmentBuilder, constraintContainer, localizationProvider);
                if (constraintResult != ConstraintValidatorResult.Valid)
                {
                    return constraintResult;
                }
            }

            return ConstraintValidatorResult.Valid;
        }

        private ConstraintValidatorResult ValidateConstraint(
            IEnumerable<Answer> answers,
            Constraint constraint,
            ISegmentBuilder segmentBuilder,
            IConstraintContainer container,
            ILocalizationProvider localizationProvider)
        {
            Ensure.ArgumentNotNull(constraint, "constraint");

            // Enum.Parse throws for a name that matches no ConstraintName member, so an unknown
            // name stops validation with an exception instead of being skipped.
            var constraintName = (ConstraintName)System.Enum.Parse(typeof(ConstraintName), constraint.Name);

            IConstraintValidator validator;
            // A known name with no registered validator is treated as satisfied.
            if (!Validators.TryGetValue(constraintName, out validator))
            {
                return ConstraintValidatorResult.Valid;
            }

            return validator.Validate(answers, segmentBuilder, constraint, container, localizationProvider);
        }
    }
}
