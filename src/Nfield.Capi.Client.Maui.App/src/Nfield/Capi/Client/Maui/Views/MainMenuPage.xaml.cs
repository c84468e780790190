using System.Collections.ObjectModel;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Models;
using TordeRia.DependencyInjection;
using MenuItem = Nfield.Capi.Client.Maui.Models.MenuItem;

namespace Nfield.Capi.Client.Maui.Views;

/// <summary>
/// The flyout of the main navigation page: the pages a MenuId can name (About, Settings) and the
/// sign-out action, shown only while someone is signed in.
/// </summary>
public partial class MainMenuPage : ContentPage
{
    internal readonly ObservableCollection<IMenuItem> MenuItems;

    public MainMenuPage()
    {
        InitializeComponent();

        MenuItems = new ObservableCollection<IMenuItem>
        {
            new MenuItem { Id = new MenuId(NavigationItemId.About), Title = StringResources.menu_about, Image = ImageSource.FromFile("ic_action_info.png"), IsVisible = true },
            new MenuItem { Id = new MenuId(NavigationItemId.Settings), Title = StringResources.menu_settings, Image = ImageSource.FromFile("ic_action_settings.png"), IsVisible = true },
            new MenuItem { Id = new MenuId(ActionItemId.SignOut), Title = StringResources.menu_signout, Image = ImageSource.FromFile("ic_action_exit.png"), IsVisible = false }
        };
        menuItemsListView.ItemsSource = MenuItems;
    }

    /// <summary>
    /// Shows sign-out only while a user is signed in; the sign-in page calls this each time it
    /// appears, after the session has been reset.
    /// </summary>
    public void UpdateSignOutButtonStatus()
    {
        var signedIn = DependencyResolverProvider.Current.Resolve<ICurrentUser>().UserName != null;
        var signOutItem = MenuItems.First(m => m.Id.ActionItemId == ActionItemId.SignOut);
        if (signOutItem.IsVisible != signedIn)
        {
            signOutItem.IsVisible = signedIn;
            // The item does not notify, so it is put back to make the list redraw its row.
            var index = MenuItems.IndexOf(signOutItem);
            MenuItems.RemoveAt(index);
            MenuItems.Insert(index, signOutItem);
        }
    }

    internal async void MenuItemTapped(object sender, ItemTappedEventArgs e)
    {
        menuItemsListView.SelectedItem = null;
        if (e.Item is IMenuItem item)
        {
            await OpenAsync(item).ConfigureAwait(true);
        }
    }

    internal async Task OpenAsync(IMenuItem item)
    {
        var mainPage = DependencyResolverProvider.Current.Resolve<IMainNavigationPage>();
        if (item.Id.MenuType == MenuType.Navigation)
        {
            await mainPage.PushAsync(item.Id.NavigationItemId, false).ConfigureAwait(true);
        }
        else if (item.Id.ActionItemId == ActionItemId.SignOut)
        {
            // The remembered pages belong to the signed-in user, so they go before the sign-in
            // page is shown.
            mainPage.RootPageNavigationStack.Clear();
            await DependencyResolverProvider.Current.Resolve<ISignOutFunction>().ExecuteAsync().ConfigureAwait(true);
            await mainPage.NavigateTo(NavigationItemId.SignIn).ConfigureAwait(true);
            UpdateSignOutButtonStatus();
        }
    }
}
