/*
 * Carries the domain id for a clear-domain command; ToString renders it as 'Domain id: <id>'.
 */
namespace Nfield.Capi.Client.Core.CommandParameters
{
    using TordeRia;

    public class ClearDomainCommandParameter : CommandParameterBase
    {
        public string DomainId { get; set; }

        public override string ToString()
        {
            return "Domain id: {0}".FormatInvariant(this.DomainId);
        }
    }
}
