/*
 * Updates the tree items in a StackLayout when an id is selected, using its parent ids, or when an
 * id is unselected.
 */
using System.Collections.Generic;

namespace Nfield.Capi.Client.Maui.ViewModels.QuotaOld
{
    public interface IQuotaOldCheckerHelper
    {
        void UpdateSelectedItems(StackLayout treeItems, IList<string> parentsIds, string selectedId);

        void UpdateUnselectItems(StackLayout treeItems, string unselectedId);
    }
}
