/*
 * Records the sample record values that drive quota, as a 'QuotaVariables' para data line.
 * WriteParaData loads the survey, the interview result and the current interview's sample record.
 * It stops when SurveyHasQuota rejects the survey or no quota JSON exists for the sampling point.
 * Otherwise it searches the quota tree for an attribute whose odinVariable matches each sample
 * key. Every match adds a one-property object to an array, which is written once at the end.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Extensions;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield;
    using TordeRia.Nfield.Models;
    using TordeRia.Nfield.Quota;

    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class QuotaVariablesParaDataWriter : ParaDataWriterBase
    {
        private readonly IQuotaProvider _quotaProvider;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        public QuotaVariablesParaDataWriter(ISurveysRepository surveysRepository, IQuotaProvider quotaProvider, ICurrentInterviewRepository currentInterviewRepository, ISurveyParaDataRepository paraDataRepository, IInterviewResultsRepository interviewResultsRepository)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(quotaProvider, "quotaProvider");
            Ensure.ArgumentNotNull(currentInterviewRepository, "currentInterviewRepository");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");

            this._surveysRepository = surveysRepository;
            this._quotaProvider = quotaProvider;
            this._currentInterviewRepository = currentInterviewRepository;
            this._interviewResultsRepository = interviewResultsRepository;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            Survey survey = this._surveysRepository.FindSurvey(surveyId);
            InterviewResult result = this._interviewResultsRepository.FindResultByInterviewId(interviewId);
            // The sample record comes from the current-interview repository, not from a lookup by
            // interviewId.
            IEnumerable<KeyValuePair<string, string>> sampleRecord = this._currentInterviewRepository.GetSampleRecord();

            if (!SurveyHasQuota(survey, result.IsTest))
            {
                return;
            }

            string quota = this._quotaProvider.GetQuota(survey, result.SamplingPointId);
            // A null or empty quota string ends the call with no line written; when quota exists
            // but nothing matches, an empty array is still written.
            if (string.IsNullOrEmpty(quota))
            {
                return;
            }

            JArray writerParaData = new JArray();
            var parsedQuota = JObject.Parse(quota);

            foreach (var item in sampleRecord)
            {
                // Entries with a null key cannot match an odinVariable and are skipped.
                if (item.Key == null)
                {
                    continue;
                }
                JToken foundAttribute = null;
                QuotaJson.RecursiveTraverseQuotaItems(
                    parsedQuota,
                    attribute =>
                        {
                            var odinVariable = (string)attribute["odinVariable"];
                            // Matching ignores case, so a sample key 'REGION' matches odinVariable
                            // 'region'.
                            return !string.IsNullOrEmpty(odinVariable) && odinVariable.Equals(item.Key, StringComparison.OrdinalIgnoreCase);
                        },
                    attribute => foundAttribute = attribute,
                    level => true,
                    level => { },
                    false);

                if (foundAttribute != null)
                {
                    JObject parentObject = new JObject();
                    // The property name is the attribute's own spelling of the odinVariable, not
                    // the sample key: key 'REGION' with value 'North' and odinVariable 'region'
                    // gives {"region": "North"}.
                    string odinVariable = (string)foundAttribute["odinVariable"];
                    parentObject[odinVariable] = item.Value;
                    writerParaData.Add(parentObject);
                }
            }

            this.WriteParaDataLine(surveyId, interviewId, "QuotaVariables", writerParaData);
        }

        /// <summary>
        /// Returns false for face-to-face surveys with no work package and for test interviews of
        /// telephone surveys; every other case counts as having quota.
        /// </summary>
        private static bool SurveyHasQuota(Survey survey, bool isTest)
        {
            if (survey.SurveyType() == SurveyType.Face2Face && string.IsNullOrEmpty(survey.WorkPackage))
            {
                return false;
            }
            if (isTest && survey.SurveyType() == SurveyType.Telephone)
            {
                return false;
            }
            return true;
        }
    }
}
