/*
 * A cmdlet registered as "GetSamplingPointCustomData" that returns the custom data items of one
 * sampling point. Execute reads the survey and sampling point ids from its parameters and asks the
 * repository for that point. It returns the point's CustomDataItems, or null when the point is not
 * found. The repository arrives through the constructor and is required.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Repositories;
using TordeRia;
using TordeRia.DependencyInjection;
using TordeRia.Logging;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("GetSamplingPointCustomData")]
    internal sealed class GetSamplingPointCustomDataCmdlet
    : CmdletWithResultBase<IEnumerable<SamplingPointCustomData>, Nfield.Capi.Client.Core.CmdletParameters.GetSamplingPointCustomDataParameters>
    {
        private readonly ISamplingPointsRepository _samplingPointsRepository;

        public GetSamplingPointCustomDataCmdlet(ISamplingPointsRepository samplingPointsRepository)
        {
            Ensure.ArgumentNotNull(samplingPointsRepository, "samplingPointsRepository");
            _samplingPointsRepository = samplingPointsRepository;
        }

        protected override IEnumerable<SamplingPointCustomData> Execute(CmdletParameters.GetSamplingPointCustomDataParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            string samplingPointId = parameters.SamplingPointId;
            string surveyId = parameters.SurveyId;

            // The repository takes the survey id first and the sampling point id second.
            var samplingPoint = _samplingPointsRepository.FindSamplingPoint(surveyId, samplingPointId);
            // Yields null either when no point matches or when the point has no CustomDataItems.
            return samplingPoint?.CustomDataItems;
        }
    }
}
