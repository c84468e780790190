/*
 * Merges the para data stored for an interview into its ParaData JSON. Each entry is written under
 * its ParaDataType key. Keys absent from the repository are kept, and matching keys are
 * overwritten.
 */
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Models;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Extensions
{
    internal static class InterviewResultExtensions
    {
        public static void UpdateParaData(this InterviewResult interviewResult, ISurveyParaDataRepository paraData)
        {
            var paraDataJson = interviewResult.ParaData == null ? new JObject() : JObject.Parse(interviewResult.ParaData);

            foreach (var surveyParaData in paraData.GetParaData(interviewResult.SurveyId, interviewResult.InterviewId))
            {
                // When two entries share a ParaDataType, the later one wins.
                paraDataJson[surveyParaData.ParaDataType] = surveyParaData.Value;
            }

            var jsonConverter = DependencyResolverProvider.Current.Resolve<IJsonConverter>();
            interviewResult.ParaData = jsonConverter.SerializeObject(paraDataJson);
        }
    }
}
