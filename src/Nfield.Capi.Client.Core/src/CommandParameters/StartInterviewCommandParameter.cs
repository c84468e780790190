/*
 * Carries the context for starting an interview: the survey, sampling point and address ids, the
 * quota levels, and the work-package, test and resuming flags. It provides value equality over all
 * seven properties, so two separately built objects with the same values compare equal. Because
 * the class is sealed, the as cast in Equals(object) is the only type check needed.
 */
using System;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    public sealed class StartInterviewCommandParameter : CommandParameterBase, IInterviewStartContext, IEquatable<StartInterviewCommandParameter>
    {
        public string SurveyId { get; set; }
        public bool HasWorkPackage { get; set; }
        public string QuotaLevels { get; set; }
        public bool IsTest { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public bool IsInterviewingResuming { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as StartInterviewCommandParameter);
        }

        public bool Equals(StartInterviewCommandParameter other)
        {
            if (other == null)
            {
                return false;
            }

            // Strings compare with ordinal, case-sensitive ==, and two null ids count as equal.
            return SurveyId == other.SurveyId &&
                   AddressId == other.AddressId &&
                   SamplingPointId == other.SamplingPointId &&
                   HasWorkPackage == other.HasWorkPackage &&
                   IsTest == other.IsTest &&
                   IsInterviewingResuming == other.IsInterviewingResuming &&
                   QuotaLevels == other.QuotaLevels;
        }

        public override string ToString()
        {
            return "Survey id: " + SurveyId + ", Sampling point id: " + SamplingPointId + ", Address id: " + AddressId +
                   string.Format(", HasWorkPackage: {0}, IsTest: {1}, IsResuming: {2}, QuotaLevels: {3}",
                       HasWorkPackage, IsTest, IsInterviewingResuming, QuotaLevels);
        }

        /// <summary>
        /// Hashes six of the seven compared properties and leaves IsInterviewingResuming out. Equal
        /// objects still get equal hashes, and objects that differ only in that flag share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(SurveyId, QuotaLevels, HasWorkPackage, AddressId, IsTest, SamplingPointId);
        }
    }
}
