/*
 * Public parameter holder for a template list and a default-template-changed flag, with no checks.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
  public class SyncTemplatesParameter : CmdletParametersBase
    {
        public bool HasDefaultTemplateChanged {get;set;}
        public IEnumerable<TemplateInfo> TemplateList {get;set;}
    }
}
