/*
 * Records which quota levels an interview fell into, as a 'Quota' para data line holding one
 * object per selected level with its id and its name path. WriteParaData reads the interview's
 * stored QuotaLevels JSON array of level ids. GetQuotaParaData then loads the quota tree for the
 * survey and the interview's sampling point and locates each id with FindLevel. It drops levels
 * that have a selected child and builds each path with GetFullPathToNode.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    using System;

    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.ClientData;
    using Nfield.Capi.Client.Core.Repositories;
    using Nfield.Capi.Client.Core.Utilities;

    using TordeRia;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.Models;

    [Binding(typeof(IParaDataWriter), AllowMultipleBindings = true)]
    internal sealed class QuotaLevelsParaDataWriter : ParaDataWriterBase
    {
        private readonly IQuotaProvider _quotaProvider;
        private readonly ISurveysRepository _surveysRepository;
        private readonly IInterviewResultsRepository _interviewResultsRepository;

        public QuotaLevelsParaDataWriter(ISurveysRepository surveysRepository, IQuotaProvider quotaProvider, ISurveyParaDataRepository paraDataRepository, IInterviewResultsRepository interviewResultsRepository)
            : base(paraDataRepository)
        {
            Ensure.ArgumentNotNull(surveysRepository, "surveysRepository");
            Ensure.ArgumentNotNull(quotaProvider, "quotaProvider");
            Ensure.ArgumentNotNull(interviewResultsRepository, "interviewResultsRepository");

            this._surveysRepository = surveysRepository;
            this._quotaProvider = quotaProvider;
            this._interviewResultsRepository = interviewResultsRepository;
        }

        public override void WriteParaData(string surveyId, string interviewId)
        {
            Survey survey = this._surveysRepository.FindSurvey(surveyId);
            InterviewResult result = this._interviewResultsRepository.FindResultByInterviewId(interviewId);
            // With no stored levels the method returns without writing, so such interviews get no
            // 'Quota' line rather than an empty one.
            if (result.QuotaLevels == null)
            {
                return;
            }

            this.WriteParaDataLine(surveyId, interviewId, "Quota", this.GetQuotaParaData(survey, result, JArray.Parse(result.QuotaLevels)));
        }

        private JArray GetQuotaParaData(Survey survey, InterviewResult interviewData, JArray quotaLevels)
        {
            JArray writerParaData = new JArray();

            JObject jsonQuota = JObject.Parse(this._quotaProvider.GetQuota(survey, interviewData.SamplingPointId));

            foreach (JToken level in quotaLevels)
            {
                var foundLevel = FindLevel(jsonQuota, level.ToString());

                // Only the most specific selection is kept: with selected ids ["1","11"], where
                // level 11 sits directly under level 1, level 1 is skipped and only 11 is written.
                if (!IsAnyOneSelectedUnderLevel(quotaLevels, foundLevel))
                {
                    var jsonLevel =
                        new JObject
                            {
                                { "levelId", foundLevel["id"].ToString() },
                                { "path", GetFullPathToNode(foundLevel, "").TrimEnd(',') }
                            };

                    writerParaData.Add(jsonLevel);
                }
            }

            return writerParaData;
        }

        /// <summary>
        /// Depth-first search from a node through attributes[].levels[], comparing ids as strings;
        /// returns the first match in document order, or null when the id is absent.
        /// </summary>
        private static JToken FindLevel(JToken jsonLevel, string levelId)
        {
            if (jsonLevel["id"] != null && jsonLevel["id"].ToString() == levelId)
            {
                return jsonLevel;
            }

            var attributes = jsonLevel["attributes"];
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    foreach (var jlevel in attribute["levels"])
                    {
                        var res = FindLevel(jlevel, levelId);
                        if (res != null)
                        {
                            return res;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Looks only one layer down: it checks the levels directly under this level's attributes
        /// against every selected id, not deeper descendants.
        /// </summary>
        private static bool IsAnyOneSelectedUnderLevel(JArray selectedLevels, JToken currentLevel)
        {
            var attributes = currentLevel["attributes"];

            if (attributes == null)
            {
                return false;
            }

            foreach (var attribute in attributes)
            {
                foreach (var level in attribute["levels"])
                {
                    foreach (var selectedLevel in selectedLevels)
                    {
                        if (selectedLevel.ToString() == level["id"].ToString())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks Parent links up to the root, prepending the 'name' of every object node on the way
        /// except the parentless root; arrays and properties add nothing. For a level named 'Male'
        /// under an attribute named 'Gender' it yields 'Gender,Male,', whose trailing comma the
        /// caller trims.
        /// </summary>
        private static string GetFullPathToNode(JToken currentNode, string pathSoFar)
        {
            if (currentNode.Type == JTokenType.Object && currentNode.Parent != null)
            {
                pathSoFar = currentNode["name"] + "," + pathSoFar;
            }

            if (currentNode.Parent != null)
            {
                return GetFullPathToNode(currentNode.Parent, pathSoFar);
            }

            return pathSoFar;
        }
    }
}
