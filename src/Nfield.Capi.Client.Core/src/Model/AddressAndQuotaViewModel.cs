namespace Nfield.Capi.Client.Core.Model
{
    /// <summary>
    /// An address as the address page receives it, with the quota of its sampling point as JSON in
    /// WorkPackage.
    /// </summary>
    public class AddressAndQuotaViewModel : AddressViewModel
    {
        public string WorkPackage { get; set; }
    }
}
