/*
 * Shows one context-menu entry: the constructor fills the label and separator from the given item,
 * and a tap records a UI-usage event before it runs the item's action.
 */
using Microsoft.Maui.Controls.Xaml;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.Models;
using TordeRia;

namespace Nfield.Capi.Client.Maui.Views.DataTemplates;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ContextMenuItemContentView
{
    private readonly ContextMenuItem _data;
    private readonly IAppCenterEventTraker _appCenterEventTraker;

    public ContextMenuItemContentView(ContextMenuItem data, IAppCenterEventTraker appCenterEventTraker)
    {
        Ensure.ArgumentNotNull(data, nameof(data));
        Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));
        
        _data = data;
        _appCenterEventTraker = appCenterEventTraker;
        // This must run before Separator and LabelName are used, because it creates them.
        InitializeComponent();

        // Opacity 0 hides the separator but keeps its space in the layout.
        Separator.Opacity = _data.ShowSeparator ? 1 : 0;

        LabelName.Text = _data.Name;
    }

    internal void TapItemCommand(object sender, EventArgs e)
    {
        _appCenterEventTraker.TrackUIUsage(UiUsage.ContextMenuClicked, _data.Name);
        // The action gets the item's parent id, not the item.
        _data.Action.Execute(_data.ParentId);
    }
}
