/*
 * Backs a XAML resource dictionary whose resources load at construction.
 */
using Microsoft.Maui.Controls;

namespace Nfield.Capi.Client.Maui.Resources;

public partial class StylesGeneralResources : ResourceDictionary
{
	public StylesGeneralResources()
	{
		// Without this call, the dictionary stays empty.
		this.InitializeComponent();
	}
}
