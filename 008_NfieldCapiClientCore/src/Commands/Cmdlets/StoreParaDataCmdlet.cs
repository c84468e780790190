/*
 * Lets every injected para data writer record its data for one interview. Execute calls each
 * writer in enumeration order with the same survey and interview ids; an empty set does nothing.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    using System.Collections.Generic;
    using Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters;
    using Nfield.Capi.Client.Core.CmdletParameters;
    using Ensure = TordeRia.Ensure;

    [CmdletDefinition(CmdletTokens.StoreParaData)]
    internal sealed class StoreParaDataCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly IEnumerable<IParaDataWriter> _writers;

        public StoreParaDataCmdlet(IEnumerable<IParaDataWriter> writers)
        {
            Ensure.ArgumentNotNull(writers, "writers");
            _writers = writers;
        }

        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, "parameters");
            foreach (var writer in _writers)
            {
                // There is no exception handling here, so a writer that throws stops the remaining
                // writers.
                writer.WriteParaData(parameters.SurveyId, parameters.InterviewId);
            }
        }
    }
}
