/*
 * Turns a JSON quota tree into TreeNodeItem objects for display. CreateNode reads a single node. A
 * node without an "id" becomes an expandable group, and its name becomes the variable id passed to
 * its children. A node with an id is selectable and takes its parent's variable id.
 * CreateNodesCascade walks the children depth first and extends the ancestor-id list at each
 * level.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Maui.Models;
using StringResources = Nfield.Capi.Client.Maui.App.Resources.StringResources;

namespace Nfield.Capi.Client.Maui.ViewModels.Quota
{
    /// <summary>
    /// Registered as a singleton for IQuotaNodeHelper; the class has no fields, so calls share no
    /// state.
    /// </summary>
    [Binding(typeof(IQuotaNodeHelper), Behavior = BindingBehavior.Singleton)]
    public class QuotaNodeHelper : IQuotaNodeHelper
    {
        public TreeNodeItem CreateNode(JToken jNode, int level, IList<string> parentsIds, string parentVariableId)
        {
            Ensure.ArgumentNotNull(jNode, nameof(jNode));

            string id = (string)jNode["id"];
            TreeNodeType nodeType = id == null ? TreeNodeType.Expandable : TreeNodeType.Selectable;
            string nodeName = (string)jNode["name"];
            string variableId = nodeType == TreeNodeType.Expandable ? nodeName : parentVariableId;
            JToken target = jNode["target"];
            JToken successfulCount = jNode["successfulCount"];
            JToken isSelectionOptional = jNode["isSelectionOptional"];
            JToken isPreselected = jNode["isPreselected"];

            // A missing flag counts as false; a present one is cast to bool.
            bool selectionChecked = isPreselected != null && (bool)isPreselected;
            bool showMandatoryDescription = isSelectionOptional != null && (bool)isSelectionOptional;

            int achievedCount = 0;
            int? remainingCount;

            // Example: successfulCount 7 with target 10 gives achieved 7 and remaining 3. With 12
            // and 10, remaining is clamped to 0. A null target gives a null remaining. If either
            // field is absent, achieved is 0 and remaining is null.
            if (successfulCount != null && target != null)
            {
                achievedCount = (int)successfulCount;

                int? targetInt = (int?)target;
                remainingCount = targetInt != null ? (achievedCount < targetInt ? targetInt.Value - achievedCount : 0) : null;
            }
            else
            {
                remainingCount = null;
            }

            // Colours are looked up by key on each call, so Application.Current and these resource
            // keys must exist; otherwise the lookup or the cast throws.
            Color accent = (Color)Microsoft.Maui.Controls.Application.Current.Resources["Highlight"];
            Color primaryAccent = (Color)Microsoft.Maui.Controls.Application.Current.Resources["Accent"];
            Color primaryText = (Color)Microsoft.Maui.Controls.Application.Current.Resources["PrimaryDarkText"];
            Color secondaryText = (Color)Microsoft.Maui.Controls.Application.Current.Resources["PrimaryText"];
            string mandatoryAsString = StringResources.quota_mandatory;

            // Counts are formatted with the invariant culture, and a null remaining count is
            // passed as a null string.
            TreeNodeItem item = new TreeNodeItem(nodeType, nodeName, level, parentsIds, showMandatoryDescription, primaryAccent, primaryText, accent, secondaryText, mandatoryAsString, id, variableId, achievedCount.ToString(CultureInfo.InvariantCulture), remainingCount?.ToString(CultureInfo.InvariantCulture), selectionChecked);

            return item;
        }

        public TreeNodeItem CreateNodesCascade(JToken jNode, int level, IList<string> parentsIds, string parentVariableId)
        {
            Ensure.ArgumentNotNull(jNode, nameof(jNode));

            TreeNodeItem item = CreateNode(jNode, level, parentsIds, parentVariableId);

            JToken attributes = jNode["attributes"];
            JToken levels = jNode["levels"];

            // Case there are children elements
            if (attributes != null || levels != null)
            {
                // Children sit one level deeper than this node.
                int nextLevel = level += 1;
                // A copy keeps sibling subtrees from sharing one list. Expandable nodes have no id
                // and add nothing, so the list holds only selectable ancestors.
                List<string> nextParentsIds = new List<string>(parentsIds);

                if (!String.IsNullOrEmpty(item.Id))
                {
                    nextParentsIds.Add(item.Id);
                }

                // When both keys are present, only "attributes" is walked.
                JToken childElements = attributes ?? levels;

                foreach (JToken childNode in childElements)
                {
                    TreeNodeItem childItem = CreateNodesCascade(childNode, nextLevel, nextParentsIds, item.VariableId);
                    item.Children.Add(childItem);
                }
            }

            return item;
        }
    }
}
