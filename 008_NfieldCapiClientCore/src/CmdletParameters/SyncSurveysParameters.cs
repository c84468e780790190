/*
 * Public parameter holder for a list of survey media files, with no checks.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  public class SyncSurveysParameters : CmdletParametersBase{
        public IEnumerable<SurveyMediaFiles> SurveysList { get; set; }

    }
}
