/*
 * Records which quota levels an interview ended in, as one "Quota" paradata line. WriteParaData
 * loads the survey and the interview result and parses the result's stored level ids as a JSON
 * array. GetQuotaParaData then matches each id against the quota tree the quota provider returns
 * for the interview's sampling point. In that tree, objects carry "id", "name" and "attributes",
 * and each attribute holds a "levels" array, which FindLevel searches depth-first. A selected
 * level is kept only if none of its direct child levels is also selected, and it is written with
 * its id and a comma-separated path of names.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Core.Utilities;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Models;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class QuotaLevelsParaDataWriter : ParaDataWriterBase
    {
        private readonly IQuotaProvider _quotaProvider;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;

        public QuotaLevelsParaDataWriter(ISurveysRepository surveysRepository, IQuotaProvider quotaProvider,
            ISurveyParaDataRepository paraDataRepository, IInterviewResultsRepository interviewResultsRepository)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, nameof(surveysRepository));
            Ensure.ArgumentNotNull(quotaProvider, nameof(quotaProvider));
            Ensure.ArgumentNotNull(interviewResultsRepository, nameof(interviewResultsRepository));
            _surveysRepository = surveysRepository;
            _quotaProvider = quotaProvider;
            _interviewResultsRepository = interviewResultsRepository;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            Survey surveyData = _surveysRepository.FindSurvey(surveyId);
            InterviewResult interviewData = _interviewResultsRepository.FindResultByInterviewId(interviewId);

            // An interview with no result, or with no stored quota levels, gets no Quota line at
            // all.
            if (interviewData?.QuotaLevels == null)
                return;

            // QuotaLevels holds JSON array text of level ids, and malformed text makes
            // JArray.Parse throw.
            var quotaLevelsArray = JArray.Parse(interviewData.QuotaLevels);
            JToken quotaParaData = GetQuotaParaData(surveyData, interviewData, quotaLevelsArray);
            WriteParaDataLine(surveyId, interviewId, "Quota", quotaParaData);
        }

        private JArray GetQuotaParaData(Survey survey, InterviewResult interviewData, JArray quotaLevels)
        {
            var result = new JArray();
            // When the provider returns a null or empty description, the empty array is still
            // written as the Quota line.
            string quotaDescription = _quotaProvider.GetQuota(survey, interviewData.SamplingPointId);

            if (!string.IsNullOrEmpty(quotaDescription))
            {
                JObject rootQuota = JObject.Parse(quotaDescription);
                foreach (var level in quotaLevels)
                {
                    // A level id missing from the quota tree makes selectedLevel null, and that
                    // level is skipped.
                    var selectedLevel = FindLevel(rootQuota, level.ToString());
                    if (selectedLevel == null)
                        continue;

                    // A level with a selected child is a parent of a deeper selection and is left
                    // out. For example, selected ["A","A1"] with A1 directly under A yields only
                    // A1.
                    if (!IsAnyOneSelectedUnderLevel(quotaLevels, selectedLevel))
                    {
                        var levelData = new JObject
                        {
                            { "levelId", ((JValue)selectedLevel["id"]).ToString() },
                            { "path", GetFullPathToNode(selectedLevel, string.Empty).TrimEnd(',') }
                        };
                        result.Add(levelData);
                    }
                }
            }
            return result;
        }

        private static JToken FindLevel(JToken jsonLevel, string levelId)
        {
            // Ids are compared as strings, so a numeric id 5 in the tree matches a selected "5".
            if (jsonLevel["id"] != null && (((JValue)(jsonLevel["id"])).ToString() == levelId))
                return jsonLevel;

            var attributes = jsonLevel["attributes"];
            if (attributes != null)
            {
                foreach (JToken attribute in attributes)
                {
                    foreach (var level in attribute["levels"])
                    {
                        var foundLevel = FindLevel(level, levelId);
                        if (foundLevel != null) return foundLevel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only one step down, at the levels of this node's own attributes, and not at deeper
        /// descendants.
        /// </summary>
        private static bool IsAnyOneSelectedUnderLevel(JArray selectedLevels, JToken currentLevel)
        {
            var attributes = currentLevel["attributes"];
            if (attributes == null) return false;

            foreach (var attribute in attributes)
            {
                foreach (var attributeLevel in attribute["levels"])
                {
                    foreach (var selectedLevel in selectedLevels)
                        if (((JValue)selectedLevel).ToString() == ((JValue)attributeLevel["id"]).ToString())
                            return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks up through Parent links and prepends the name of each object that has a parent.
        /// Arrays and properties add nothing, and the root object has no parent, so its name is
        /// never included. Root → attribute "Gender" → level "Male" builds "Gender,Male," before
        /// the caller trims the trailing comma.
        /// </summary>
        private static string GetFullPathToNode(JToken currentNode, string pathSoFar)
        {
            if (currentNode.Type == JTokenType.Object)
            {
                if (currentNode.Parent != null)
                    pathSoFar = currentNode["name"] + @"," + pathSoFar;
            }

            if (currentNode.Parent != null)
                return GetFullPathToNode(currentNode.Parent, pathSoFar);

            return pathSoFar;
        }
    }
}
