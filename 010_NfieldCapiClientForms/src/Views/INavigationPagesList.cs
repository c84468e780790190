/*
 * Looks up navigation pages by NavigationItemId and back, disposes a web UI page by key, and picks
 * the quota page variant with a boolean.
 */
using Nfield.Capi.Client.Forms.Models;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views
{
    public interface INavigationPagesList
    {
        NavigationPage this[NavigationItemId key] { get; }

        bool TryGetKey(NavigationPage value, out NavigationItemId key);

        void DisposeWebUIPage(NavigationItemId keycurrentKey);

        void SetQuotaPage(bool old);
    }
}
