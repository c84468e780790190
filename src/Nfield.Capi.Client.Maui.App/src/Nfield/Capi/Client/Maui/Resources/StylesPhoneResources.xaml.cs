/*
 * Code-behind that loads this resource dictionary's XAML markup when constructed.
 */
using Microsoft.Maui.Controls;

namespace Nfield.Capi.Client.Maui.Resources;

public partial class StylesPhoneResources : ResourceDictionary
{

    public StylesPhoneResources()
    {
        InitializeComponent();
    }
}
