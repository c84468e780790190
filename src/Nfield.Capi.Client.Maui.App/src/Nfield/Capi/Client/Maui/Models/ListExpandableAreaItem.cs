/*
 * One entry of an expandable area: an image, a name with its description, and a main description.
 */
namespace Nfield.Capi.Client.Maui.Models
{
    public class ListExpandableAreaItem
    {
        public ImageSource Image { get; set; }
        public string Name { get; set; }
        public string NameDescription { get; set; }
        public string MainDescription { get; set; }
    }
}
