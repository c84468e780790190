/*
 * Merges the paradata the repository holds for one interview into that result's JSON paradata, one
 * property per paradata type, and stores the reserialized JSON back on the result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TordeRia.DependencyInjection;
using TordeRia.Json;
using TordeRia.Nfield.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;

namespace Nfield.Capi.Client.Core.Extensions
{
    internal static class InterviewResultExtensions
    {
        public static void UpdateParaData(this InterviewResult interviewResult, ISurveyParaDataRepository paraData)
        {
            var jParadata = interviewResult.ParaData == null ? new JObject() : JObject.Parse(interviewResult.ParaData);

            foreach (var para in paraData.GetParaData(interviewResult.SurveyId, interviewResult.InterviewId))
            {
                // A repository entry replaces any existing property with the same type name;
                // properties with other names already in the JSON are kept.
                jParadata[para.ParaDataType] = para.Value;
            }
            
            var jsonConverter = DependencyResolverProvider.Current.Resolve<IJsonConverter>();
            interviewResult.ParaData = jsonConverter.SerializeObject(jParadata);
        }
    }
}
