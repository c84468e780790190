/*
 * Contract for view animations. The three fade methods are awaited and return a bool. The
 * expandable area and context menu animations are fire-and-forget and call the given action when
 * shown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.UI
{
    public interface IAnimationHelper
    {
        Task<bool> FadeToShow(VisualElement view);

        Task<bool> FadeToShowHide(VisualElement view);

        Task<bool> FadeToHide(VisualElement view);

        void AnimateExpandableArea(StackLayout expandableAreaContainer, Grid expandableAreaItems, double expandableAreaHeight, Action callbackOnShow);

        void AnimateContextMenu(StackLayout contextMenuContainer, StackLayout contextMenuItems, Action callbackOnShow);
    }
}
