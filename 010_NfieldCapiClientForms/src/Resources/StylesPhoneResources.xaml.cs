/*
 * Builds the phone style resource dictionary by loading its XAML markup on construction.
 */
using Xamarin.Forms;

namespace Obdetec.Capi.Client.Forms.Resources
{
    public partial class StylesPhoneResources : ResourceDictionary
    {
        public StylesPhoneResources()
        {
            InitializeComponent();
        }
    }
}
