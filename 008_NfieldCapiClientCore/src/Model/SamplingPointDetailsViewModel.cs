/*
 * Builds the detail screen text for one sampling point, converting its counts into
 * invariant-culture strings once in the constructor.
 */
namespace Nfield.Capi.Client.Core.Model
{
    using System;
    using System.Globalization;

    using Nfield.Capi.Client.Core.ClientData;

    using TordeRia;

    public class SamplingPointDetailsViewModel
    {
        public SamplingPointDetailsViewModel(SamplingPoint samplingPointData)
        {
            Ensure.ArgumentNotNull(samplingPointData, "samplingPointData");

            this.SurveyId = samplingPointData.SurveyId;
            this.SamplingPointId = samplingPointData.SamplingPointId;
            this.Name = samplingPointData.Name;
            this.Description = samplingPointData.Description;
            this.FieldworkOfficeName = samplingPointData.FieldworkOfficeName;

            // Only a flag is kept here; the image name itself is not copied.
            if (!string.IsNullOrEmpty(samplingPointData.ImageName))
            {
                this.SamplingPointImageExists = true;
            }

            var successCount = samplingPointData.Quota.SuccessfulCount;
            // Remaining quota target, floored at zero, or "-" when there is no target. For
            // example, target 10 with 7 successes gives "3", and target 10 with 12 gives "0". This
            // uses the quota's SuccessfulCount, which is a different field from the
            // SuccessfulCount shown below.
            this.ToDo = !samplingPointData.Quota.Target.HasValue
                            ? "-"
                            : Math.Max(0, samplingPointData.Quota.Target.Value - successCount).ToString(
                                CultureInfo.InvariantCulture);

            // More than one assigned interviewer marks the target as shared; one or zero does not.
            this.IsJointTarget = samplingPointData.AssignedInterviewerCount > 1;

            this.SuccessfulInterviews = samplingPointData.SuccessfulCount.ToString(CultureInfo.InvariantCulture);
            this.ScreenOutInterviews = samplingPointData.UnsuccessfulCount.ToString(CultureInfo.InvariantCulture);
            this.DroppedOutInterviews = samplingPointData.DroppedOutInterviews.ToString(CultureInfo.InvariantCulture);
            this.TestInterviews = samplingPointData.TestInterviews.ToString(CultureInfo.InvariantCulture);
        }

        public string SurveyId { get; private set; }

        public string SamplingPointId { get; private set; }

        public string Name { get; private set; }

        public string SuccessfulInterviews { get; set; }

        public string ScreenOutInterviews { get; set; }

        public string DroppedOutInterviews { get; set; }

        public string TestInterviews { get; set; }

        public string ToDo { get; set; }

        public string Description { get; set; }

        public string FieldworkOfficeName { get; set; }

        /// <summary>
        /// The constructor does not set WorkPackage or AutomaticSynchronization, so they stay null
        /// and false until assigned.
        /// </summary>
        public string WorkPackage { get; set; }

        public bool SamplingPointImageExists { get; set; }

        public bool AutomaticSynchronization { get; set; }

        public bool IsJointTarget { get; set; }
    }
}
