using TordeRia;

using Nfield.Capi.Client.Maui.Models;

using Microsoft.Maui.Controls.Xaml;

namespace Nfield.Capi.Client.Maui.Views.DataTemplates
{
    /// <summary>
    /// A content view for expandable area items.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpandableAreaItemContentView : ContentView
    {
        /// <summary>
        /// The data on which the content of this view is based.
        /// </summary>
        private readonly ListExpandableAreaItem _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandableAreaItemContentView"/> class.
        /// </summary>
        /// <param name="data">The data on which the content of this view is based.</param>
        public ExpandableAreaItemContentView(ListExpandableAreaItem data)
        {
            // The data is required; every label, the image and the Name property read from it, so
            // a null item is rejected here instead of failing later.
            Ensure.ArgumentNotNull(data, "data");

            _data = data;

            // The named controls only exist after InitializeComponent, so the fields below must be
            // set after this call.
            InitializeComponent();

            // set ui fields based on data
            if (_data.Name != null)
            {
                // An empty string is not null, so it still shows the label, just with no text.
                this.LabelName.Text = _data.Name;
            }
            else
            {
                // A missing title is hidden rather than left blank so the remaining labels close
                // up without a gap.
                this.LabelName.IsVisible = false;
            }

            if (_data.NameDescription != null)
            {
                this.LabelNameDescription.Text = _data.NameDescription;
            }
            else
            {
                this.LabelNameDescription.IsVisible = false;
            }

            if (_data.MainDescription != null)
            {
                this.LabelMainDescription.Text = _data.MainDescription;
            }
            else
            {
                this.LabelMainDescription.IsVisible = false;
            }

            if (_data.Image != null)
            {
                this.Image.Source = _data.Image;
            }
            else
            {
                // Hiding the image lets the text stack start at the left edge of the card.
                this.Image.IsVisible = false;
            }
        }

        /// <summary>
        /// Gets the name of the data item on which the content of this view is based.
        /// </summary>
        public string Name => _data.Name;
    }
}
