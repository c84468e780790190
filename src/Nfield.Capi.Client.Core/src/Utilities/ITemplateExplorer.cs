/*
 * Contract listing a domain's template names and a template's view names; GetViewNames takes the
 * template name before the domain id.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Utilities
{
    public interface ITemplateExplorer
    {
        IEnumerable<string> GetTemplateNames(string domainId);

        IEnumerable<string> GetViewNames(string templateName, string domainId);
    }
}
