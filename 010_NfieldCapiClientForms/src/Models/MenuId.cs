/*
 * Holds one menu item id of either kind as a plain integer, with MenuType recording which
 * constructor set it.
 */
using System;

namespace Obdetec.Capi.Client.Forms.Models
{
    public class MenuId
    {
        private readonly int _id;

        public MenuType MenuType { get; private set; }

        public MenuId(ActionItemId id)
        {
            MenuType = MenuType.Action;
            _id = (int)id;
        }

        public MenuId(NavigationItemId id)
        {
            MenuType = MenuType.Navigation;
            _id = (int)id;
        }

        /// <summary>
        /// Reading the id of the other kind gives None instead of casting the stored integer to an
        /// unrelated enum value.
        /// </summary>
        public ActionItemId ActionItemId => MenuType != MenuType.Action ? ActionItemId.None : (ActionItemId)_id;

        public NavigationItemId NavigationItemId => MenuType != MenuType.Navigation ? NavigationItemId.None : (NavigationItemId)_id;
    }
}
