/*
 * Declares shared enums for navigation targets, menu actions, context-menu entries, setting kinds,
 * tree nodes and view outcomes. It also declares the contracts for selectable list items and menu
 * items.
 */
namespace Nfield.Capi.Client.Maui.Models;

/// <summary>
/// None comes first, so it is the default value, 0.
/// </summary>
public enum NavigationItemId
{
    None,
    SignIn,
    WebUI,
    About,
    Settings,
    Root,
    Quota,
    SamplingPoints,
    Addresses,
    AddressDetails,
    AddressResponseCode,
    Syncing,
    CreateAppointment,
    Location,
    EndInterview
}

/// <summary>
/// None is again the default, 0.
/// </summary>
public enum ActionItemId
{
    None,
    SignOut,
}

/// <summary>
/// This enum has no None member, so an unassigned value reads as StartTest.
/// </summary>
public enum ContextMenuId
{
    StartTest,
    ShowInstructions,
    ShowInstructionsImage,
    EditSamplingPoint,
    SetSamplingPointResponseCode,
    CopyTestLink,
    ShowContactHistory
}


public enum SettingType
{
    Boolean,
    Selector,
    Input,
    Info
}

public enum TreeNodeType
{
    Expandable,
    Selectable
}

public enum MenuType
{
    Action,
    Navigation
}

public enum ViewResultType
{
    Success,
    Error
}

public interface ISelectableItem
{
    public int Id { get; set; }
    public bool Selected { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// Id is typed as MenuId, not as either of the enums above.
/// </summary>
public interface IMenuItem
{
    public MenuId Id { get; set; }
    public bool IsVisible { get; set; }
    public string Title { get; set; }
    public ImageSource Image { get; set; }
    public bool IsSelected { get; set; }
}
