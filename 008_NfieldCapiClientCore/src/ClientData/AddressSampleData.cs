/*
 * Holds one name/value pair of sample data attached to an Address.
 */
namespace Nfield.Capi.Client.Core.ClientData
{
   public class AddressSampleData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
