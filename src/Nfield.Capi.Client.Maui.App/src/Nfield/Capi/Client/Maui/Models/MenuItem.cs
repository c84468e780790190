namespace Nfield.Capi.Client.Maui.Models;

/// <summary>
/// Settable data for a menu entry: identifier, title, image, visibility and selection.
/// </summary>
public class MenuItem : IMenuItem
{
    public MenuId Id { get; set; }

    public string Title { get; set; }

    public ImageSource Image { get; set; }

    public bool IsVisible { get; set; }

    public bool IsSelected { get; set; }
}
