/*
 * Declares animation helpers: fading a MAUI visual element in or out, and animating a context
 * menu.
 */
using Microsoft.Maui.Controls;
using Nfield.Capi.Client.Maui.Services;


namespace Nfield.Capi.Client.Maui.UI;

public interface IAnimationHelper
{
    //source https://learn.microsoft.com/en-us/dotnet/maui/user-interface/animation/basic?view=net-maui-8.0#fadein
    void FadeToShow(VisualElement view);
    void FadeToHide(VisualElement view);

    /// <summary>
    /// Takes the outer menu container and its item layout separately, plus a callback tied to the
    /// menu being shown.
    /// </summary>
    void AnimateContextMenu(StackLayout contextMenuContainer, StackLayout contextMenuItems,
        Action callbackOnShow);
}
