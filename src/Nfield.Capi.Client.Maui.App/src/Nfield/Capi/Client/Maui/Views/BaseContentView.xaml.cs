/*
 * Places the view assigned to MainContent inside the MainView container declared in this view's
 * XAML.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Maui.Views;

public partial class BaseContentView : ContentView
{
	private View _mainView;
	public View MainContent
	{
		get => _mainView;
		set
		{
			_mainView = value;
			// Appends rather than replaces, so views assigned earlier stay inside MainView.
			MainView.Children.Add(_mainView);
		}
	}
	public BaseContentView()
	{
		InitializeComponent();
	}
}
