/*
 * Records which sample-record values correspond to quota variables for an interview. It loads the
 * survey, the interview result and the current sample record. It returns early when the survey has
 * no applicable quota or the quota provider returns empty text, and otherwise parses the quota
 * JSON. For each keyed sample field it searches the quota tree for an attribute whose odinVariable
 * matches the key, ignoring case, and collects one object mapping that variable to the sample
 * value per match. The collected array is stored under the para-data type QuotaVariables.
 */
using System;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Quota;
using Newtonsoft.Json.Linq;
using TordeRia.Nfield;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    /// <summary>
    /// Registered as one of several permitted IParaDataWriter bindings.
    /// </summary>
    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class QuotaVariablesParaDataWriter : ParaDataWriterBase
    {
        private readonly IQuotaProvider _quotaProvider;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;
        private readonly ICurrentInterviewRepository _currentInterviewRepository;

        public QuotaVariablesParaDataWriter(
            ISurveysRepository surveysRepository,
            IQuotaProvider quotaProvider,
            ICurrentInterviewRepository currentInterviewRepository,
            ISurveyParaDataRepository paraDataRepository,
            IInterviewResultsRepository interviewResultsRepository)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(quotaProvider, nameof(quotaProvider));
            Ensure.ArgumentNotNull(currentInterviewRepository, nameof(currentInterviewRepository));
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));

            _surveysRepository = surveysRepository;
            _quotaProvider = quotaProvider;
            _currentInterviewRepository = currentInterviewRepository;
            _interviewResultsRepository = interviewResultsRepository;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            var survey = _surveysRepository.FindSurvey(surveyId);
            var interviewResult = _interviewResultsRepository.FindResultByInterviewId(interviewId);
            var sampleRecord = _currentInterviewRepository.GetSampleRecord();

            // The test flag comes from the stored interview result, not from the survey.
            if (!SurveyHasQuota(survey, interviewResult.IsTest))
            {
                return;
            }

            var quota = _quotaProvider.GetQuota(survey, interviewResult.SamplingPointId);

            // An empty quota string writes no QuotaVariables line at all.
            if (string.IsNullOrEmpty(quota))
            {
                return;
            }

            var jQuotaAttributes = new JArray();

            var jQuota = JObject.Parse(quota);

            foreach (var item in sampleRecord)
            {
                if (item.Key != null)
                {
                    JToken foundAttribute = null;
                    // The level callbacks accept every level and do nothing per level. Each time
                    // the match action runs it overwrites foundAttribute, so when several
                    // attributes are reported the last one wins.
                    QuotaJson.RecursiveTraverseQuotaItems(
                        jQuota,
                        attribute =>
                        {
                            // A missing odinVariable casts to null, which the IsNullOrEmpty check
                            // rejects.
                            var prefillVariable = (string) attribute["odinVariable"];

                            return !string.IsNullOrEmpty(prefillVariable) && prefillVariable.Equals(item.Key,
                                StringComparison.OrdinalIgnoreCase);
                        },
                        attribute => { foundAttribute = attribute; },
                        level => { return true; },
                        level => { },
                        false);

                    if (foundAttribute != null)
                    {
                        var jAttribute = new JObject();

                        var odinVariable = (string) foundAttribute["odinVariable"];

                        // The property name uses the quota's own spelling. For example, sample key
                        // AGE matching quota variable Age yields {"Age": value}.
                        jAttribute[odinVariable] = item.Value;

                        jQuotaAttributes.Add(jAttribute);
                    }
                }
            }

            // When no sample key matches, an empty array is still written.
            WriteParaDataLine(surveyId, interviewId, "QuotaVariables", jQuotaAttributes);
        }

        private static bool SurveyHasQuota(Survey survey, bool isTest)
        {
            if (survey.SurveyType == SurveyType.Basic && string.IsNullOrEmpty(survey.WorkPackage))
            {
                // Quota not set for this survey type without a work package
                return false;
            }

            // Survey types without the Addresses feature keep their quota for test interviews too.
            if (isTest && survey.SurveyType.HasFeatures(SurveyFeatures.Addresses))
            {
                // Quota not set on a test interview with addresses
                return false;
            }

            return true;
        }
    }
}
