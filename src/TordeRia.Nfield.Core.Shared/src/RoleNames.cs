/*
 * Application role name constants. The manager API shares the manager UI's role, so the two
 * resolve to the same string and cannot be told apart by role.
 */
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield
{
    public static class RoleNames
    {
        //nfield roles
        public const string InterviewingUI = "TordeRia.Nfield.Web.Interviewing";
        public const string SaaSAdministration = "Nfield.SaaS.Administration";
        public const string ManagerUI = "TordeRia.Nfield.Web.Manager";

        /// <summary>
        /// The suppression covers the spelling of "Api" in the member name. The value is an alias
        /// of ManagerUI.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Api")]
        public const string ManagerApi = RoleNames.ManagerUI;
    }
}
