/*
 * Carries whether a user is logged in for a log-directory change.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class ChangeLogDirectoryCommandParameters : CommandParameterBase
    {
        public bool IsUserLoggedIn { get;  set; }
    }
}
