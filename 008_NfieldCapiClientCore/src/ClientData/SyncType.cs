namespace Nfield.Capi.Client.Core.ClientData
{
    /// <summary>
    /// The numeric values are fixed; the sync page is told the type by its name, "Full" or
    /// "Partial".
    /// </summary>
    public enum SyncType
    {
        /// <summary>
        /// Full survey download
        /// </summary>
        Full = 0,

        /// <summary>
        /// Sync of interview data only
        /// </summary>
        Partial = 1,
    }
}
