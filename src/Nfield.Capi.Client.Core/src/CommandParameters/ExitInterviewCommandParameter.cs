using System;
using Nfield.Capi.Client.Core;

namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Exit options. SaveData and Suspend are independent flags, and Url may be null.
    /// </summary>
    public class ExitInterviewCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Should the data be saved in the interview before exiting?
        /// </summary>
        public bool SaveData { get; set; }

        /// <summary>
        /// Should the interview be suspended after exit?
        /// </summary>
        public bool Suspend { get; set; }

        /// <summary>
        /// The url to navigate to after exiting the interview
        /// </summary>
        public Uri Url { get; set; }
    }
}
