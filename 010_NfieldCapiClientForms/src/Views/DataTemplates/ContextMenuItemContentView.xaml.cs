/*
 * Renders one context menu entry from a ContextMenuItem: the constructor checks both dependencies,
 * builds the XAML and fills in the name and separator. A tap records a main menu UI usage event
 * under the item name, then runs the item's action with its parent id.
 */
using System;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.Models;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.DataTemplates
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContextMenuItemContentView
    {
        private readonly ContextMenuItem _data;
        private readonly IAppCenterEventTraker _appCenterEventTraker;

        public ContextMenuItemContentView(ContextMenuItem data, IAppCenterEventTraker appCenterEventTraker)
        {
            TordeRia.Ensure.ArgumentNotNull(data, nameof(data));
            TordeRia.Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));

            this._data = data;

            this._appCenterEventTraker = appCenterEventTraker;

            // InitializeComponent must run first because it creates the Separator and LabelName
            // elements that the next two lines set.
            InitializeComponent();

            // The separator is shown only when ShowSeparator equals true; otherwise it is made
            // fully transparent.
            Separator.Opacity = _data.ShowSeparator == true ? 1 : 0;
            LabelName.Text = _data.Name;
        }

        internal void TapItemCommand(object sender, EventArgs e)
        {
            _appCenterEventTraker.TrackUIUsage(UiUsage.MainMenuSelectItem, _data.Name);
            this._data.Action.Execute(this._data.ParentId);
        }
    }
}
