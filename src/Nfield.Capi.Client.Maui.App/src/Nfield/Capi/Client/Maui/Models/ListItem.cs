/*
 * A row in a list screen with texts, an image, enable states and an optional context menu. The
 * static ShowingMenu is shared by all instances, so at most one row reports its menu as expanded
 * at a time.
 */
namespace Nfield.Capi.Client.Maui.Models;

public class ListItem
{
    public static ListItem ShowingMenu { get; set; }

    public string Id { get; set; } = null!;

    public string Title { get; set; } = null!;

    public string Subtitle { get; set; } = null!;

    public string WarningText { get; set; } = null!;

    public string Description { get; set; } = null!;

    public string Description2ndLine { get; set; } = null!;

    public string MainActionButtonText { get; set; } = null!;

    public ImageSource Image { get; set; } = null!;

    /// <summary>
    /// True only when ContextMenuItems is non-null and holds at least one entry.
    /// </summary>
    public bool ContextMenuEnabled => ContextMenuItems?.Any() ?? false;

    public IList<ContextMenuItem> ContextMenuItems { get; internal set; } = null!;

    public bool ContextMenuExpanded
    {
        get => this == ShowingMenu;
        // Setting true makes this row the open one, so any other row now reads false; setting
        // false clears ShowingMenu even if another row held it.
        set
        {
            if (value)
            {
                ShowingMenu = this;
            }
            else
            {
                ShowingMenu = null;
            }
        }
    }

    public bool IsEnabled { get; set; } = true;

    public bool MainActionButtonEnabled { get; set; } = true;

    /// <summary>
    /// Read from the application resources when the item is created, so Application.Current must
    /// exist and hold a Color under DefaultTintColor.
    /// </summary>
    public string ImageTintColor { get; set; } = ((Color)Application.Current.Resources["DefaultTintColor"]).ToHex();
}
