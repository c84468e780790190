/*
 * Kinds of server account, each pinned to a fixed integer from 0 to 7.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield
{
    public enum ServerAccountType
    {
        Capi = 0,
        Manager = 1,
        Interviewing = 2,
        SaaSAdmin = 3,
        Redirector = 4,
        Billing = 5,
        Composer = 6,

        /// <summary>
        /// The suppression stops the analyzer from flagging the casing of this member's name.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Sa")]
        Sa = 7,
    }
}
