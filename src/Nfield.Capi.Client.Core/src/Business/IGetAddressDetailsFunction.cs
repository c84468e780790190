
namespace Nfield.Capi.Client.Core.Business
{
    /// <summary>
    /// Returns the details of the current address.
    /// </summary>
    public interface IGetAddressDetailsFunction : IFunction<string>
    {
    }
}
