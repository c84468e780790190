/*
 * Declares the building of TreeNodeItem quota nodes from JSON tokens, given a depth level, the
 * ancestors' ids and the parent's variable id.
 */
using System.Collections.Generic;
using Nfield.Api.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Maui.Models;

namespace Nfield.Capi.Client.Maui.ViewModels.Quota;

public interface IQuotaNodeHelper
{
    public TreeNodeItem CreateNode(JToken jNode, int level, IList<string> parentsIds, string parentVariableId);
    public TreeNodeItem CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, string parentVariableId);
}
