/*
 * Propagates selection state through a tree of QuotaOldTreeNodeContentView views nested in
 * StackLayouts. UpdateSelectedItems selects expandable nodes, nodes whose id is in the given
 * ancestor list, and the selected node itself. It then deselects their non-expandable siblings and
 * descends only into the nodes it matched. UpdateUnselectItems searches the whole tree for one id
 * and clears the selection below it. NodeData is assigned back after each change so the view
 * receives the update.
 */
namespace Nfield.Capi.Client.Forms.ViewModels.QuotaOld
{
    using System;
    using System.Collections.Generic;
    using Nfield.Capi.Client.Forms.Views.QuotaOld;
    using TordeRia.DependencyInjection;
    using Xamarin.Forms;

    [Binding(typeof(IQuotaOldCheckerHelper), Behavior = BindingBehavior.Singleton)]
    public class QuotaOldCheckerHelper : IQuotaOldCheckerHelper
    {
        public void UpdateSelectedItems(StackLayout treeItems, IList<string> parentsIds, string selectedId)
        {
            // Every child of the layout is treated as a QuotaOldTreeNodeContentView.
            foreach (var node in treeItems?.Children)
            {
                var cNode = node as QuotaOldTreeNodeContentView;
                var item = cNode.NodeData;
                if ((item.IsExpandable ||
                        (parentsIds != null && parentsIds.Contains(item.Id)) ||
                        item.Id.Equals(selectedId, StringComparison.Ordinal)))
                {
                    item.Selected = true;
                    // Assigns the same item back so the view takes up the changed Selected flag.
                    cNode.NodeData = item;

                    // The last entry of ParentsIds is the immediate parent, so ParentsIds must be
                    // non-empty here; siblings are the other nodes in this layout that share that
                    // parent.
                    this.UnselectSibling(treeItems, item.ParentsIds[item.ParentsIds.Count - 1], item.Id);

                    // Only matched nodes are descended into, so selection never reaches branches
                    // outside the ancestor path.
                    this.UpdateSelectedItems(cNode.ChildrenStackLayout, parentsIds, selectedId);
                }
            }
        }

        public void UpdateUnselectItems(StackLayout treeItems, string unselectedId)
        {
            foreach (var node in treeItems?.Children)
            {
                var cNode = node as QuotaOldTreeNodeContentView;
                if (cNode.NodeData.Id.Equals(unselectedId, StringComparison.Ordinal))
                {
                    this.UnselectChildren(cNode.ChildrenStackLayout);
                }

                // The search continues below a match too, so every occurrence of the id in the
                // tree is handled.
                this.UpdateUnselectItems(cNode.ChildrenStackLayout, unselectedId);
            }
        }

        /// <summary>
        /// Deselects nodes in the same layout that share parentId, leaving out the selected node
        /// and expandable ones, and clears the subtree of each node it deselects.
        /// </summary>
        private void UnselectSibling(StackLayout treeChildItems, string parentId, string selectedId)
        {
            foreach (var sibling in treeChildItems.Children)
            {
                var cSibling = sibling as QuotaOldTreeNodeContentView;
                var siblingParentsIds = cSibling.NodeData.ParentsIds;
                if (siblingParentsIds[siblingParentsIds.Count - 1].Equals(parentId, StringComparison.Ordinal) &&
                    !cSibling.NodeData.Id.Equals(selectedId, StringComparison.Ordinal) &&
                    !cSibling.NodeData.IsExpandable)
                {
                    var siblingItem = cSibling.NodeData;
                    siblingItem.Selected = false;
                    cSibling.NodeData = siblingItem;

                    this.UnselectChildren(cSibling.ChildrenStackLayout);
                }
            }
        }

        /// <summary>
        /// Non-expandable children are deselected. Recursion then goes only into children that are
        /// still selected, which after this step can only be expandable ones.
        /// </summary>
        private void UnselectChildren(StackLayout treeChildItems)
        {
            foreach (var child in treeChildItems.Children)
            {
                var cChild = child as QuotaOldTreeNodeContentView;
                if (!cChild.NodeData.IsExpandable)
                {
                    var item = cChild.NodeData;
                    item.Selected = false;
                    cChild.NodeData = item;
                }

                if (cChild.NodeData.Selected)
                {
                    this.UnselectChildren(cChild.ChildrenStackLayout);
                }
            }
        }
    }
}
