/*
 * A public list of surveys and their media files with no checks and no EnsureInitialized call.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    public class SyncSurveysParameters : CmdletParametersBase
    {
        public IEnumerable<SurveyMediaFiles> SurveysList { get; set; }
    }
}
