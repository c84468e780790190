/*
 * Carries the id of the domain to clear, and ToString prints it with a label.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    public class ClearDomainCommandParameter : CommandParameterBase
    {
        public string DomainId { get; set; }

        public override string ToString()
        {
            return "Domain id: " + DomainId;
        }
    }
}
