/*
 * Builds TreeNodeItem trees for the quota screen from JSON quota definitions. CreateNodesCascade
 * creates each node with CreateNode, then recurses into its "attributes" array, or its "levels"
 * array when there are no attributes. Each recursion passes a deeper level, the list of ancestor
 * ids gathered so far, and the variable id. Colours are read from Application.Current resources,
 * so the application resources must be loaded before any node is built.
 */
namespace Nfield.Capi.Client.Forms.ViewModels.Quota
{
    using System.Collections.Generic;
    using System.Globalization;
    using Nfield.Capi.Client.Forms.Models;
    using Nfield.Capi.Client.Forms.Resources;
    using TordeRia;
    using TordeRia.DependencyInjection;
    using Newtonsoft.Json.Linq;
    using Xamarin.Forms;

    [Binding(typeof(IQuotaNodeHelper), Behavior = BindingBehavior.Singleton)]
    public class QuotaNodeHelper : IQuotaNodeHelper
    {
        /// <summary>
        /// A node without "id" is a Parent and its name becomes the variable id; a node with an id
        /// is a Child and inherits parentVariableId. The remaining count is target minus
        /// successful, floored at zero: target 50 and successful 42 give "8", and successful 60
        /// gives "0". If either field is missing, successful stays "0" and the remaining count is
        /// null.
        /// </summary>
        public TreeNodeItem CreateNode(JToken jNode, int level, IList<string> parentsIds, string parentVariableId)
        {
            Ensure.ArgumentNotNull(jNode, "jNode");

            var id = (string)jNode["id"];
            var nodeType = id == null ? (int)TreeNodeType.Parent : (int)TreeNodeType.Child;
            var name = (string)jNode["name"];
            var variableId = nodeType == (int)TreeNodeType.Parent ? name : parentVariableId;
            var maxTargetJToken = jNode["target"];
            var successfulJToken = jNode["successfulCount"];
            var isSelectionOptionalJToken = jNode["isSelectionOptional"];
            var isPreselectedJToken = jNode["isPreselected"];
            // Missing flags default to false.
            bool isPreselected = isPreselectedJToken != null && (bool)isPreselectedJToken;
            bool isSelectionOptional = isSelectionOptionalJToken != null && (bool)isSelectionOptionalJToken;
            int successful = 0;
            int? diffTargetCount = null;
            if (successfulJToken != null && maxTargetJToken != null)
            {
                successful = (int)successfulJToken;
                // The nullable cast means a JSON null target leaves the remaining count null.
                int? maxTarget = (int?)maxTargetJToken;
                if (maxTarget.HasValue)
                {
                    diffTargetCount = successful < maxTarget ? maxTarget - successful : 0;
                }
            }

            var isValidAccent = (Color)Application.Current.Resources["Highlight"];
            var selectedAccentColor = (Color)Application.Current.Resources["Accent"];
            var unselectedAccentColor = (Color)Application.Current.Resources["PrimaryDarkText"];
            var selectedPrimaryTextColor = (Color)Application.Current.Resources["PrimaryText"];
            var needed = StringResources.quota_mandatory;

            return new TreeNodeItem(
                (TreeNodeType)nodeType,
                name,
                level,
                parentsIds,
                isSelectionOptional,
                selectedAccentColor,
                unselectedAccentColor,
                isValidAccent,
                selectedPrimaryTextColor,
                needed,
                id,
                variableId,
                successful.ToString(CultureInfo.InvariantCulture),
                diffTargetCount?.ToString(CultureInfo.InvariantCulture),
                isPreselected);
        }

        public TreeNodeItem CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, string parentVariableId)
        {
            Ensure.ArgumentNotNull(jNode, "jNode");

            var currentNode = this.CreateNode(jNode, level, parentsIds, parentVariableId);
            var jAttributes = jNode["attributes"];
            var jLevels = jNode["levels"];

            if (jAttributes != null || jLevels != null)
            {
                // Children sit one level deeper than this node; every child shares the same
                // cLevel.
                var cLevel = ++level;
                // Each node gets its own copy of the ancestor list so sibling branches do not
                // share entries; only nodes with an id add themselves, so Parent nodes never
                // appear in it.
                var cParents = new List<string>(parentsIds);

                if (!string.IsNullOrEmpty(currentNode.Id))
                {
                    cParents.Add(currentNode.Id);
                }

                // When both arrays exist, "attributes" is used and "levels" is ignored.
                foreach (var child in jAttributes ?? jLevels)
                {
                    var newNode = this.CreateNodesCascade(child, cLevel, cParents, currentNode.VariableId);
                    currentNode.Children.Add(newNode);
                }
            }

            return currentNode;
        }
    }
}
