/*
 * Checks submitted interview answers against each constraint container on the current screen, as
 * an extension attached to an execution context. IsValid first resets the current segment's error
 * state. It then asks the injected container validator to check the containers in turn, and that
 * validator may write an error code and text onto the segment. The localization provider is
 * fetched lazily from the context, so Attach must run before IsValid.
 */
#region

using System.Linq;
using System.ServiceModel;
using TordeRia.DependencyInjection;

#endregion

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal class InterviewDataConstraintValidator : IInterviewDataConstraintValidator
    {
        internal IExecutionContext ExecutionContext;
        private readonly IConstraintContainerValidator _constraintContainerValidator;
        private ILocalizationProvider _localizationProvider;

        public InterviewDataConstraintValidator(IConstraintContainerValidator constraintContainerValidator)
        {
            Ensure.ArgumentNotNull(constraintContainerValidator, "constraintContainerValidator");
            _constraintContainerValidator = constraintContainerValidator;
        }

        /// <summary>
        /// Resolved on first use and cached until Detach clears it, so a reattached instance
        /// fetches the provider from its new context.
        /// </summary>
        private ILocalizationProvider LocalizationProvider
        {
            get
            {
                return _localizationProvider
                       ??
                       (_localizationProvider = ExecutionContext.GetExtension<ILocalizationProvider>());
            }
        }

        public bool IsValid(InterviewData interviewData)
        {
            var screenBuilder = ExecutionContext.GetExtension<Builders.IScreenBuilder>();
            var segmentBuilder = screenBuilder.CurrentSegmentBuilder;
            // Validators write the error only on failure, so without this reset an error from an
            // earlier check would survive into this one.
            segmentBuilder.ValidationError = ValidationErrorCode.None;
            segmentBuilder.ValidationErrorText = null;

            // Any stops at the first container whose validation returns false, so later containers
            // are not checked. The result is false only when a container fails and the segment
            // then holds an error code other than None; with no containers the result is true.
            return (!screenBuilder.ConstraintContainers.Any(
                container =>
                    !_constraintContainerValidator.ValidateConstraints(interviewData, container, segmentBuilder,
                        LocalizationProvider))
                 || (segmentBuilder.ValidationError == ValidationErrorCode.None));
        }

        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            ExecutionContext = owner;
        }

        public void Detach(ExecutionContext owner)
        {
            ExecutionContext = null;
            _localizationProvider = null;
        }
    }
}
