/*
 * A data template whose content comes from its paired XAML, compiled at build time.
 */
namespace Nfield.Capi.Client.Maui.Views.CustomComponents
{
	using Microsoft.Maui.Controls;
	using Microsoft.Maui.Controls.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalendarHeader : DataTemplate
	{
		public CalendarHeader()
		{
			// Builds the template from its XAML; without this call the template stays empty.
			InitializeComponent();
		}
	}
}
