/*
 * Passes one survey and interview pair to each injected paradata writer in turn. What gets stored
 * therefore depends entirely on which writers the container supplies.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters;
using Nfield.Capi.Client.Core.CmdletParameters;
using TordeRia;

namespace Nfield.Capi.Client.Core.Commands.Cmdlets
{
    [CmdletDefinition("StoreParaData")]
    internal sealed class StoreParaDataCmdlet : CmdletBase<SurveyInterviewIdParameters>
    {
        private readonly IEnumerable<IParaDataWriter> _writers;

        public StoreParaDataCmdlet(IEnumerable<IParaDataWriter> writers)
        {
            Ensure.ArgumentNotNull(writers, nameof(writers));
            _writers = writers;
        }

        protected override void Execute(SurveyInterviewIdParameters parameters)
        {
            Ensure.ArgumentNotNull(parameters, nameof(parameters));

            // Writers run in enumeration order; an exception from one ends the loop, so any later
            // writers are skipped.
            foreach (var writer in _writers)
            {
                writer.WriteParaData(parameters.SurveyId, parameters.InterviewId);
            }
        }
    }
}
