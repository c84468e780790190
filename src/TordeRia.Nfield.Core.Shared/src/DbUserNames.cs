/*
 * Database login names as constants. It has the same six member names as DBRoleNames, so a role
 * and its login can be paired by member name.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield
{
    /// <summary>
    /// The suppression stops the analyzer from flagging the casing of the "Db" prefix in the class
    /// name.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Db")]
    public static class DbUserNames
    {
        public const string Manager = "nfieldmanageronazure";
        public const string SaaSAdmin = "nfieldsaasonazure";
        public const string Interviewing = "nfieldinterviewingonazure";
        public const string Capi = "nfieldcapionazure";
        public const string Billing = "nfieldbillingonazure";
        public const string Redirector = "nfieldredirectoronazure";
    }
}
