/*
 * Carries one flag for the copy-address preference, with the empty base ToString.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class SetCopyAddressPreferenceCommandParameter : CommandParameterBase
    {
        public bool ShouldCopyAddress { get; set; }
    }
}
