/*
 * Base for para-data writers. Subclasses implement WriteParaData and store each value through
 * WriteParaDataLine. That method passes the survey id, interview id, a type label and a JSON token
 * to the para-data repository shared by the instance.
 */
using Nfield.Capi.Client.Core.Repositories;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    internal abstract class ParaDataWriterBase : IParaDataWriter
    {
        private readonly ISurveyParaDataRepository _paraDataRepository;

        protected ParaDataWriterBase(ISurveyParaDataRepository paraDataRepository)
        {
            
            _paraDataRepository = paraDataRepository;
        }

        public abstract void WriteParaData(string surveyId, string interviewId);

        protected void WriteParaDataLine(string surveyId, string interviewId, string paraDataType, JToken value)
        {
           _paraDataRepository.StoreParaData(surveyId, interviewId, paraDataType, value);
        }
    }
}
