/*
 * Holds one list entry's texts, image and button commands, showing Title and Description whole
 * when expanded and cut to their first line when collapsed. Changing IsExpanded tells bindings to
 * re-read both getters, which call ShowOneLine on the stored text while collapsed.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.ViewModels
{
    public class ListItem : IListItem, INotifyPropertyChanged
    {
        private string _description;
        private string _title;
        private bool _isExpanded;

        public string Id { get; set; }
        public string Title
        {
            get
            {
                return IsExpanded ? _title : ShowOneLine(_title);
            }
            set
            {
                _title = value;
            }
        }
        public string Subtitle { get; set; }
        public string Description
        {
            get
            {
                return IsExpanded ? _description : ShowOneLine(_description);
            }
            set
            {
                _description = value;
            }
        }
        public string Description2ndLine { get; set; }
        public string ExpandableText { get; set; }
        public string ExpandableTitle { get; set; }
        public ImageSource Image { get; set; }
        public string DarkButtonText { get; set; }
        public string LightButtonText { get; set; }
        public ICommand OnDarkButtonClicked { get; set; }
        public ICommand OnLightButtonClicked { get; set; }
        public ICommand OnImageButtonClicked { get; set; }
        public bool IsExpandButtonVisible { get;set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            // Raises change events for Title and Description, not IsExpanded, because their
            // getters return different text depending on this flag.
            set
            {
                _isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Cuts text at its first carriage return or line feed, drops three more characters and
        /// appends an ellipsis: for "Hello\nWorld" the break is at 5, giving "He..."; for "ab\nc"
        /// Math.Max clamps the length to 0, giving "...". Null text yields a null position, the
        /// comparison is false and null is returned.
        /// </summary>
        private string ShowOneLine(string text)
        {
            var pos = text?.IndexOfAny(new char[] { '\r', '\n' });
            if (pos > -1)
            {
                return text.Substring(0, Math.Max(pos.Value - 3, 0)) + "...";
            }
            return text;
        }
    }
}
