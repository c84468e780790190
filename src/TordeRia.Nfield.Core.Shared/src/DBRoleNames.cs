/*
 * Database role names as constants, so each role is spelled in one place. Each value is the same
 * text as its member name.
 */
namespace TordeRia.Nfield
{
    public static class DBRoleNames
    {
        public const string SaaSAdmin = "SaaSAdmin";
        public const string Manager = "Manager";
        public const string Capi = "Capi";
        public const string Interviewing = "Interviewing";
        public const string Billing = "Billing";
        public const string Redirector = "Redirector";
    }
}
