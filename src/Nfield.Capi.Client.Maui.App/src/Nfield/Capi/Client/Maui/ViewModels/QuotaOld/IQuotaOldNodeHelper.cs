/*
 * Builds TreeNodeOldItem nodes from JSON tokens at a level, given parent ids and a default
 * indentation size. The cascade overloads return the node together with a maximum level value, and
 * one of them takes a resetMaxLevel flag. ExpandAll is a settable flag on the helper.
 */
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Maui.Models;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Maui.ViewModels.QuotaOld
{
    public interface IQuotaOldNodeHelper
    {
        bool ExpandAll { get; set; }

        TreeNodeOldItem CreateNode(JToken jNode, int level, IList<string> parentsIds, double indentationDefaultSize);

        (TreeNodeOldItem node, int maximumLevelValue) CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, double indentationDefaultSize);

        (TreeNodeOldItem node, int maximumLevelValue) CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, double indentationDefaultSize, bool resetMaxLevel);
    }
}
