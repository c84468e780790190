/*
 * Carries the settings for starting an interview and implements IInterviewStartContext, so it can
 * be handed straight to SetupCurrentInterviewRepositoryParameters. Every member is an unchecked
 * auto-property.
 */
using System.Diagnostics.CodeAnalysis;
using TordeRia;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class StartInterviewCommandParameter : CommandParameterBase, IInterviewStartContext
    {
        public string SurveyId { get; set; }
        public bool HasWorkPackage { get; set; }
        public string QuotaLevels { get; set; }
        public bool IsTest { get; set; }
        public string SamplingPointId { get; set; }
        public string AddressId { get; set; }
        public bool IsInterviewingResuming { get; set; }

        /// <summary>
        /// Omits QuotaLevels, so the quota text is not part of the output.
        /// </summary>
        public override string ToString()
        {
            return "Survey id: {0}, workpackage: {1}, is test: {2}, sampling point id: {3}, Addr. id: {4}, is resuming: {5}".FormatInvariant(
                SurveyId, HasWorkPackage, IsTest, SamplingPointId, AddressId, IsInterviewingResuming);
        }
    }
}
