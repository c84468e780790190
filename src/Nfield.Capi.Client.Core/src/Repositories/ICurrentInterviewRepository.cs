/*
 * Holds the state of the interview in progress: survey, sampling point, address and interview ids,
 * test and work-package flags, quota settings and sample data. StoreData saves an InterviewResult
 * with its sample record and last runtime id. Clear resets this state, and GetResumeData returns
 * raw bytes.
 */
using System.Collections.Generic;
using TordeRia.Nfield.Models;

namespace Nfield.Capi.Client.Core.Repositories
{
    public interface ICurrentInterviewRepository
    {
        void Clear();

        byte[] GetResumeData();

        string GetPendingQuotaTree(IEnumerable<KeyValuePair<string, string>> sampleRecord);

        IEnumerable<KeyValuePair<string, string>> QuotaVariables { get; }

        IEnumerable<KeyValuePair<string, string>> GetSampleRecord();

        bool IsTest { get; set; }

        string SurveyId { get; set; }

        string QuotaLevels { get; set; }

        void StoreData(InterviewResult interviewResult, IEnumerable<KeyValuePair<string, string>> sampleRecord, string lastRuntimeId);

        string SamplingPointId { get; set; }
        string AddressId { get; set; }
        IEnumerable<KeyValuePair<string, string>> AddressSampleData { get; set; }
        bool HasWorkPackage { get; set; }
        string InterviewId { get; set; }

        void InformTemplateUsed(string domainId, string templateName);
        Dictionary<string, string> GetInterviewSampleRecord();
    }
} 
