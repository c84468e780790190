namespace Nfield.Capi.Client.Core.CommandParameters
{
    /// <summary>
    /// for when the Users specifies the preferences for whether or not to copy addresses
    /// </summary>
    public class SetCopyAddressPreferenceCommandParameter : CommandParameterBase
    {
        /// <summary>
        /// Carries a single flag and no ToString override, so logging shows only the type name.
        /// </summary>
        public bool ShouldCopyAddress { get; set; }
    }
}
