/*
 * Checks the respondent's answers against each segment's constraint containers on the current
 * screen. The screen builder, respondent answers and localization provider all come from the
 * shared execution context. IsValid returns true when there is no screen builder; otherwise every
 * segment is reset and validated in order, and the result is false if any container reports
 * Invalid.
 */
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.Builders;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal class InterviewDataConstraintValidator:
		ExecutionContextExtensionBase<IInterviewDataConstraintValidator>,
		IInterviewDataConstraintValidator
	{
		private readonly IConstraintContainerValidator _constraintContainerValidator;

		private ILocalizationProvider _localizationProvider;

		public InterviewDataConstraintValidator(IConstraintContainerValidator constraintContainerValidator)
		{
			Ensure.ArgumentNotNull(constraintContainerValidator, nameof(constraintContainerValidator));
			_constraintContainerValidator = constraintContainerValidator;
		}

		/// <summary>
		/// Resolved from the execution context on first use and then cached for later validations.
		/// </summary>
		private ILocalizationProvider LocalizationProvider => _localizationProvider ?? (_localizationProvider = ExecutionContext.GetExtension<ILocalizationProvider>());

		public bool IsValid()
		{
			var screenBuilder = ExecutionContext.GetExtension<IScreenBuilder>();
			if (screenBuilder == null) return true;
			var segments = screenBuilder.AllSegmentBuilders;
			return ValidateSegments(segments);
		}

		private bool ValidateSegments(IEnumerable<ISegmentBuilder> segments)
		{
			var isValid = true;
			var answers = ExecutionContext.GetExtension<IRespondentAnswers>();

			foreach (var segment in segments) 
			{
				// Errors are cleared before the visibility check, so hidden segments also lose
				// errors left over from an earlier validation.
				segment.ValidationError = ValidationErrorCode.None;
				segment.ValidationErrorText = null;
				if (!answers.IsSegmentVisible(segment.SegmentId)) continue;

				var segmentAnswers = answers.GetAnswersForSegment(segment.SegmentId).ToList();
				foreach (var container in segment.ConstraintContainers)
				{
					if (!answers.IsContainerVisible(container.Id)) continue;

					// Valid moves on to the next container. Any other result reaches the break
					// below, so the rest of the segment's containers are skipped. Only Invalid
					// makes the overall result false; Reprocess leaves it unchanged.
					switch (_constraintContainerValidator.ValidateConstraints(segmentAnswers, container, segment, LocalizationProvider))
					{
						case ConstraintValidatorResult.Valid:						
							continue;
						case ConstraintValidatorResult.Reprocess:
							break;
						case ConstraintValidatorResult.Invalid:							
							isValid = false;
							break;
						default:
							break;
					}
					break;
				}
			}
			return isValid;
		}
	}
}
