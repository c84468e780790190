/*
 * Contract that returns a sequence of rule strings for a domain id and template name.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core
{
    public interface IRulesProvider
    {
        IEnumerable<string> GetRuleValues(string domainId, string templateName);
    }
}
