/*
 * Template list and two default-template flags, all auto-properties with no checks.
 */
using System.Collections.Generic;
using Nfield.Capi.Client.Core.ClientData;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    public class SyncTemplatesParameter : CmdletParametersBase
    {
        public bool IsNewDefaultTemplate { get; set; }

        public bool HasDefaultTemplateChanged { get; set; }

        public IEnumerable<TemplateInfo> TemplateList { get; set; }
    }
}
