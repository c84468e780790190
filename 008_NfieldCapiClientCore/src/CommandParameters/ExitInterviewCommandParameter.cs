/*
 * Carries two flags and a Uri as unchecked auto-properties, with no ToString override.
 */
using System;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class ExitInterviewCommandParameter : CommandParameterBase
    {
        public bool SaveData { get; set; }
        public bool Suspend { get; set; }
        public Uri Url { get; set; }
    }
}
