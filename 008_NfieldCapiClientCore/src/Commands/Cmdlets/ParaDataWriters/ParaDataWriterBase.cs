namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    using Newtonsoft.Json.Linq;

    using Nfield.Capi.Client.Core.Repositories;

    using TordeRia;

    /// <summary>
    /// Base for para data writers; every line goes to the survey para data repository.
    /// </summary>
    internal abstract class ParaDataWriterBase : IParaDataWriter
    {
        private readonly ISurveyParaDataRepository _paraDataRepository;

        /// <inheritdoc />
        public abstract void WriteParaData(string surveyId, string interviewId);

        protected ParaDataWriterBase(ISurveyParaDataRepository paraDataRepository)
        {
            // The repository is not checked for null here.
            this._paraDataRepository = paraDataRepository;
        }

        /// <summary>
        /// Writes a line to the para data log.
        /// </summary>
        /// <param name="surveyId">Id of the survey the interview belongs to.</param>
        /// <param name="interviewId">Id of the interview that's actively being conducted.</param>
        /// <param name="paraDataType">The type of the para data.</param>
        /// <param name="value">The value to be logged.</param>
        protected void WriteParaDataLine(string surveyId, string interviewId, string paraDataType, JToken value)
        {
            this._paraDataRepository.StoreParaData(surveyId, interviewId, paraDataType, value);
        }
    }
}
