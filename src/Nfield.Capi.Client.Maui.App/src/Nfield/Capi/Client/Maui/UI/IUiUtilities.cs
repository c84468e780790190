/*
 * Declares helpers that refresh list views bound to observable collections and that update the
 * state of the sign-out button.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Nfield.Capi.Client.Core.ViewModels;
using Nfield.Capi.Client.Maui.Models;

namespace Nfield.Capi.Client.Maui.UI;
public interface IUiUtilities
{
    /// <summary>
    /// Takes the changed item along with its collection.
    /// </summary>
    void RefreshSelectableListView(ObservableCollection<ISelectableItem> collection, ISelectableItem item);
    void RefreshListView<T>(ObservableCollection<T> collection);
    void UpdateSignOutButtonStatus();
}
