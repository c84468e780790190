/*
 * Stores either an action or a navigation identifier as one integer tagged by MenuType; each typed
 * getter returns its None value when the tag is the other kind.
 */
namespace Nfield.Capi.Client.Maui.Models;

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

    public ActionItemId ActionItemId => MenuType == MenuType.Action ? (ActionItemId)_id : ActionItemId.None;

    public NavigationItemId NavigationItemId => MenuType == MenuType.Navigation ? (NavigationItemId)_id : NavigationItemId.None;
}
