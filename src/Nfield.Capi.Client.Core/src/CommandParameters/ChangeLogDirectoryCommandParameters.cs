namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// Parameters for the ChangeLogDirectory command
    /// </summary>
    public class ChangeLogDirectoryCommandParameters : CommandParameterBase
    {
        /// <summary>
        /// Determines if a user is logged in or not
        /// </summary>
        public bool IsUserLoggedIn { get; set; }
    }
}
