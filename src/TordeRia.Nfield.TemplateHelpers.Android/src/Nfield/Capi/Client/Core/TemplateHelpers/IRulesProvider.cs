/*
 * Contract returning the rule values for a template within a domain.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.TemplateHelpers
{
    public interface IRulesProvider
    {
        IEnumerable<string> GetRuleValues(string domainId, string templateName);
    }
}
