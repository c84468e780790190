/*
 * Builds the tablet style resource dictionary by loading its XAML markup on construction.
 */
using Xamarin.Forms;

namespace Obdetec.Capi.Client.Forms.Resources
{
    public partial class StylesTabletResources : ResourceDictionary
    {
        public StylesTabletResources()
        {
            InitializeComponent();
        }
    }
}
