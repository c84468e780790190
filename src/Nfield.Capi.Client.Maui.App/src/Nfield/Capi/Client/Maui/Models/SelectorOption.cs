namespace Nfield.Capi.Client.Maui.Models;

/// <summary>
/// One selectable option with a numeric id, a text value and a selection flag.
/// </summary>
internal class SelectorOption : ISelectableItem
{
    public int Id { get; set; }

    public bool Selected { get; set; }

    public string Value { get; set; }
}
