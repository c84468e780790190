/*
 * Shows a modal page with a caption and an editable multi-line text box and passes the edited text
 * to a caller-supplied callback. The constructor is private, so callers use
 * ShowMultilineInputAsync, which fills the controls, stores the callbacks and pushes the page.
 * Each button runs its callback and then pops the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultilineInput : ContentPage
    {
        private readonly IMainNavigationPage NavigationPage;

        public static async Task ShowMultilineInputAsync(IMainNavigationPage navigationPage, string caption, string initText, 
            string cancel = null, string ok = null,
            Action<string> OnOk = null, Action OnCancel = null)
        {
            var popup = new MultilineInput(navigationPage);
            popup.InputEditor.Text = initText;
            popup.CaptionLabel.Text = caption;
            // A null ok or cancel label falls back to the shared resource strings.
            popup.OkButton.Text = ok ?? Nfield.Capi.Client.Forms.Resources.StringResources.buttons_ok;
            popup.CancelButton.Text = cancel ?? Nfield.Capi.Client.Forms.Resources.StringResources.buttons_cancel;

            popup.OkAction = OnOk;
            popup.CancelAction = OnCancel;

            popup.BackgroundImageSource = null;
            popup.BackgroundColor = Color.Transparent;

            // The await ends once the page is pushed, and the user's choice arrives later through
            // OkAction or CancelAction.
            await popup.NavigationPage.PushModalAsync(popup);
        }

        private Action<string> OkAction { get;  set; }
        private Action CancelAction { get; set; }

        private MultilineInput(IMainNavigationPage navigationPage)
        {
            InitializeComponent();
            NavigationPage = navigationPage;
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            // The finally block pops the page even when the callback throws, so the popup still
            // closes.
            try
            {
                OkAction?.Invoke(InputEditor.Text);
            }
            finally
            {
                NavigationPage.PopModalAsync();
            }

        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                CancelAction?.Invoke();
            }
            finally
            {
                NavigationPage.PopModalAsync();
            }
        }
    }
}
