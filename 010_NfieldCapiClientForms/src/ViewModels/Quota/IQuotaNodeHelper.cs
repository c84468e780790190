/*
 * Builds TreeNodeItem values from JSON tokens at a given level, given the ancestor ids and the
 * parent variable id. CreateNode builds one node and CreateNodesCascade builds a cascade.
 */
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Forms.Models;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Forms.ViewModels.Quota
{
    public interface IQuotaNodeHelper
    {
        TreeNodeItem CreateNode(JToken jNode, int level, IList<string> parentsIds, string parentVariableId);

        TreeNodeItem CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, string parentVariableId);
    }
}
