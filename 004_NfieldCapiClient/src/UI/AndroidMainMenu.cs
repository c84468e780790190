/*
 * Connects the Android options menu to an IMainMenuUi. On creation it inflates a menu resource and
 * relabels each item with localized text. On selection it sends the chosen item's id to the
 * sign-out or settings handler.
 */
using TordeRia;
using Android.Views;
using Nfield.Capi.Client.Core.UI;

namespace Nfield.Capi.Client.UI {
    public class AndroidMainMenu {
        private readonly IMainMenuUi _mainMenu;

        public AndroidMainMenu(IMainMenuUi mainMenu) {
            _mainMenu = mainMenu;
        }

        public void OnCreateMainMenu(MenuInflater menuInflater, IMenu menu) {
            Ensure.ArgumentNotNull(menuInflater, "menuInflater");
            Ensure.ArgumentNotNull(menu, "menu");

            // If the main menu cannot execute, nothing is inflated, so no items are shown.
            if (!_mainMenu.CanExecute) {
                return;
            }

            menuInflater.Inflate(2131165184, menu);

            for (int i = 0; i < menu.Size(); i++) {
                var item = menu.GetItem(i);
                // The title inflated from the resource is used as the key for the localized text.
                string key = item.TitleFormatted.ToString();
                item.SetTitle(_mainMenu.LocalizeButtonText(key));
            }
        }

        public void OnMainMenuItemSelected(IMenuItem item) {
            Ensure.ArgumentNotNull(item, "item");

            // Item ids not matched below are ignored.
            switch (item.ItemId) {

                case 2131230722:
                    _mainMenu.OnSignOutPressed();
                    break;
                case 2131230721:
                    _mainMenu.OnSettingsPressed();
                    break;
            }
        }
    }
}
