/*
 * Code-behind for a compiled XAML DataTemplate; its constructor loads the markup-defined template
 * content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.CustomComponents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarHeader : DataTemplate
    {
        public CalendarHeader()
        {
            InitializeComponent();
        }
    }
}
