/*
 * Shows and hides MAUI elements by setting visibility, enabled state and opacity together, with no
 * animation. It also opens or closes a context menu depending on whether its container is
 * currently enabled.
 */
using System;
using TordeRia;
using TordeRia.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Nfield.Capi.Client.Maui.UI
{
	[Binding(typeof(IAnimationHelper), Behavior = BindingBehavior.Transient)]
	public class AnimationHelper : IAnimationHelper
	{
		internal int DefaultAutoHideTimeout = 8;

		public void FadeToShow(VisualElement view)
		{
			Ensure.ArgumentNotNull(view, "view");
			view.IsVisible = true;
			view.IsEnabled = true;
			view.Opacity = 1;
		}

		public void FadeToHide(VisualElement view)
		{
			Ensure.ArgumentNotNull(view, "view");
			view.Opacity = 0;
			view.IsVisible = false;
			view.IsEnabled = false;
		}

		public void AnimateContextMenu(StackLayout contextMenuContainer, StackLayout contextMenuItems,
			Action callbackOnShow)
		{
			Ensure.ArgumentNotNull(contextMenuContainer, "contextMenuContainer");
			Ensure.ArgumentNotNull(contextMenuItems, "contextMenuItems");

			// The container's IsEnabled flag chooses open or closed. Closing clears the menu
			// items, so the caller must add them again before the next show.
			if (contextMenuContainer.IsEnabled)
			{
				callbackOnShow?.Invoke();

				contextMenuContainer.IsVisible = true;
				contextMenuItems.IsVisible = true;
				contextMenuContainer.Opacity = 1;
			}
			else
			{
				contextMenuContainer.Opacity = 0;
				contextMenuItems.Children.Clear();
				contextMenuItems.IsVisible = false;
				contextMenuContainer.IsVisible = false;
			}
		}
	}
}
