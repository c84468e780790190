/*
 * Contract for the state of the interview in progress: survey, sampling point, address and
 * interview ids, quota levels, address sample data, and test and work-package flags. Clear takes
 * no arguments. GetResumeData returns raw bytes and GetSampleRecord returns the sample as string
 * pairs. StoreData saves an InterviewResult together with a sample record, and GetPendingQuotaTree
 * derives a quota string from a sample record.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ICurrentInterviewRepository
    {
        void Clear();
        bool IsTest { get; set; }

        /// <summary>
        /// The CA1006 suppressions cover the IEnumerable of KeyValuePair types used for sample
        /// records and quota variables; blank lines do not detach an attribute from its member.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]

        string GetPendingQuotaTree(IEnumerable<KeyValuePair<string, string>> sampleRecord);
     
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]

        IEnumerable<KeyValuePair<string, string>> QuotaVariables { get; }
        string SurveyId { get; set; }

        string QuotaLevels { get; set; }

        string SamplingPointId { get; set; }
        string AddressId { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IEnumerable<KeyValuePair<string, string>> AddressSampleData { get; set; }

        string InterviewId { get; set; }

        byte[] GetResumeData();

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        IEnumerable<KeyValuePair<string, string>> GetSampleRecord();

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        void StoreData(InterviewResult interviewResult, IEnumerable<KeyValuePair<string, string>> sampleRecord);

        bool HasWorkPackage { get; set; }

        void InformTemplateUsed(string domainId, string templateName);
    }
}
