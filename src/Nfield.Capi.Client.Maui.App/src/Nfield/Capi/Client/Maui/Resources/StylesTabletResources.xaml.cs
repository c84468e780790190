/*
 * Code-behind whose constructor loads the XAML-defined resources of this dictionary.
 */
using Microsoft.Maui.Controls;

namespace Nfield.Capi.Client.Maui.Resources;

public partial class StylesTabletResources : ResourceDictionary
{
	public StylesTabletResources()
	{
		InitializeComponent();
    }
}
