/*
 * Builds TreeNodeOldItem trees from JSON quota definitions and reports the deepest level reached.
 * CreateNodesCascade creates each node through CreateNode, then recurses into the "attributes"
 * array, or into "levels" when there are no attributes, and returns the root together with
 * _maxLevel. _maxLevel lives on a singleton, so it keeps growing across builds unless the overload
 * with resetMaxLevel true starts the build. ExpandAll, when true, marks every built node as
 * expanded.
 */
namespace Nfield.Capi.Client.Maui.ViewModels.QuotaOld
{
    using System.Collections.Generic;
    using System.Globalization;
    using Nfield.Capi.Client.Maui.Models;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Newtonsoft.Json.Linq;

    [Binding(typeof(IQuotaOldNodeHelper), Behavior = BindingBehavior.Singleton)]
    public class QuotaOldNodeHelper : IQuotaOldNodeHelper
    {
        /// <summary>
        /// Deepest level seen since the last reset; only CreateNode raises it and only the
        /// resetMaxLevel overload clears it.
        /// </summary>
        internal int _maxLevel;

        public bool ExpandAll { get; set; }

        /// <summary>
        /// Nodes without an id are Expandable and nodes with an id are Selectable. The remaining
        /// count is target minus successful, floored at zero, and null when either field is
        /// missing. Mandatory nodes, whose isSelectionOptional is missing or false, get the darker
        /// unselected colour and the "_b" icon variants.
        /// </summary>
        public TreeNodeOldItem CreateNode(JToken jNode, int level, IList<string> parentsIds, double indentationDefaultSize)
        {
            Ensure.ArgumentNotNull(jNode, "jNode");

            // With a stored maximum of 2, a node at level 3 raises it to 3; lower or equal levels
            // leave it unchanged.
            if (level >= this._maxLevel)
            {
                this._maxLevel = level;
            }

            var id = (string)jNode["id"];
            var name = (string)jNode["name"];
            var maxTargetJToken = jNode["target"];
            var successfulJToken = jNode["successfulCount"];
            var isSelectionOptionalJToken = jNode["isSelectionOptional"];
            var isPreselectedJToken = jNode["isPreselected"];
            bool isPreselected = isPreselectedJToken != null && (bool)isPreselectedJToken;
            bool isSelectionOptional = isSelectionOptionalJToken != null && (bool)isSelectionOptionalJToken;
            int successful = 0;
            int? diffTargetCount = null;
            if (successfulJToken != null && maxTargetJToken != null)
            {
                successful = (int)successfulJToken;
                int? maxTarget = (int?)maxTargetJToken;
                if (maxTarget.HasValue)
                {
                    diffTargetCount = successful < maxTarget ? maxTarget - successful : 0;
                }
            }

            var nodeType = id == null ? (int)TreeNodeType.Expandable : (int)TreeNodeType.Selectable;
            var selectedColor = (Color)Application.Current.Resources["AccentDarkText"];
            var unselectedColor = (Color)Application.Current.Resources["PrimaryText"];

            var expandedIconPath = "ic_listitem_expand.png";
            var contractedIconPath = "ic_listitem_contract.png";
            if (!isSelectionOptional)
            {
                unselectedColor = (Color)Application.Current.Resources["PrimaryDarkText"];
                expandedIconPath = "ic_listitem_expand_b.png";
                contractedIconPath = "ic_listitem_contract_b.png";
            }

            return new TreeNodeOldItem(
                    (TreeNodeType)nodeType,
                    name,
                    level,
                    indentationDefaultSize,
                    parentsIds,
                    isSelectionOptional,
                    unselectedColor,
                    selectedColor,
                    id,
                    ImageSource.FromFile(expandedIconPath),
                    ImageSource.FromFile(contractedIconPath),
                    successful.ToString(CultureInfo.InvariantCulture),
                    diffTargetCount?.ToString(CultureInfo.InvariantCulture),
                    isPreselected);
        }

        public (TreeNodeOldItem, int) CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, double indentationDefaultSize)
        {
            // Does not reset, so the maximum accumulates across every node of one tree; the
            // recursion below calls this overload.
            return this.CreateNodesCascade(jNode, level, parentsIds, indentationDefaultSize, false);
        }

        public (TreeNodeOldItem, int) CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, double indentationDefaultSize, bool resetMaxLevel)
        {
            Ensure.ArgumentNotNull(jNode, "jNode");

            if (resetMaxLevel)
            {
                // Resets before the root node is created, so the returned maximum reflects only
                // this tree.
                this._maxLevel = 0;
            }

            var currentNode = this.CreateNode(jNode, level, parentsIds, indentationDefaultSize);
            var jAttributes = jNode["attributes"];
            var jLevels = jNode["levels"];

            if (jAttributes != null || jLevels != null)
            {
                var cLevel = ++level;
                var cParents = new List<string>(parentsIds);

                if (!string.IsNullOrEmpty(currentNode.Id))
                {
                    cParents.Add(currentNode.Id);
                }

                foreach (var child in jAttributes ?? jLevels)
                {
                    // The recursion goes through the non-resetting overload so the maximum is not
                    // cleared mid-tree; only the node part of the result is used.
                    var newNode = this.CreateNodesCascade(child, cLevel, cParents, indentationDefaultSize).Item1;
                    currentNode.Children.Add(newNode);
                }
            }

            // Every node built while ExpandAll is true is expanded, including Selectable ones.
            if (this.ExpandAll)
            {
                currentNode.Expanded = true;
            }

            // For a root at level 0 with children at 1 and grandchildren at 2, built with a reset,
            // this returns the root and 2.
            return (currentNode, this._maxLevel);
        }
    }
}
