/*
 * Resource dictionary whose entries come from its paired XAML markup.
 */
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Resources
{

    public partial class StylesGeneralResources : ResourceDictionary
    {
        public StylesGeneralResources()
        {
            // Fills this dictionary from the XAML when constructed.
            InitializeComponent();
        }
    }
}
