/*
 * Plain implementation of IMenuItem: a menu id with its title, image, and visibility and selection
 * flags, all settable after creation.
 */
using Nfield.Capi.Client.Core.Interfaces;
using Nfield.Capi.Client.Forms.Extensions;
using Valleno.Interview.Engine.Menu;
using TordeRia;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Models
{
    public class MenuItem : IMenuItem
    {
        public MenuId Id { get; set; }

        public string Title { get; set; }

        public ImageSource Image { get; set; }

        public bool IsVisible { get; set; }

        public bool IsSelected { get; set; }
    }
}
