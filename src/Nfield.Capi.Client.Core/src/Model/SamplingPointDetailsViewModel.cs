/*
 * Builds display strings for one sampling point's details from a SamplingPoint record, formatting
 * all counts in invariant culture.
 */
using System;
using System.Globalization;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;

namespace Nfield.Capi.Client.Core.Model
{
    public class SamplingPointDetailsViewModel
    {
        public SamplingPointDetailsViewModel(SamplingPoint samplingPointData)
        {
            Ensure.ArgumentNotNull(samplingPointData, nameof(samplingPointData));

            SurveyId = samplingPointData.SurveyId;
            SamplingPointId = samplingPointData.SamplingPointId;
            Name = samplingPointData.Name;
            Description = samplingPointData.Description;
            FieldworkOfficeName = samplingPointData.FieldworkOfficeName;

            // The image flag is set only when ImageName is non-empty; otherwise it stays false.
            if (!String.IsNullOrEmpty(samplingPointData.ImageName))
            {
                SamplingPointImageExists = true;
            }

            var successfulCount = samplingPointData.Quota.SuccessfulCount;
            // No target gives "-". Otherwise the remainder is clamped at zero: a target of 10 with
            // 4 successful gives "6", and with 12 successful gives "0".
            ToDo = samplingPointData.Quota.Target == null
                ? "-"
                : Math.Max(0, samplingPointData.Quota.Target.Value - successfulCount)
                    .ToString(CultureInfo.InvariantCulture);

            // More than one assigned interviewer marks the target as shared.
            IsJointTarget = samplingPointData.AssignedInterviewerCount > 1;
            SuccessfulInterviews = samplingPointData.SuccessfulCount.ToString(CultureInfo.InvariantCulture);
            ScreenOutInterviews = samplingPointData.UnsuccessfulCount.ToString(CultureInfo.InvariantCulture);
            DroppedOutInterviews = samplingPointData.DroppedOutInterviews.ToString(CultureInfo.InvariantCulture);
            TestInterviews = samplingPointData.TestInterviews.ToString(CultureInfo.InvariantCulture);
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
        /// The constructor does not set WorkPackage, so it stays null until a caller assigns it.
        /// </summary>
        public string WorkPackage { get; set; }

        public bool SamplingPointImageExists { get; set; }

        /// <summary>
        /// Also left false by the constructor for the caller to set.
        /// </summary>
        public bool AutomaticSynchronization { get; set; }

        public bool IsJointTarget { get; set; }
    }
}
