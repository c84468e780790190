/*
 * Keeps a fixed map from navigation item ids to page types and uses it in both directions. GetPage
 * looks up an id's type and lets CreateNavigationPage resolve that type through the dependency
 * resolver and wrap it in a NavigationPage. GetKey goes the other way, matching a navigation
 * page's current page type against the map's values. DisposeWebUIPage relies on GetKey to decide
 * whether to dispose a web UI page and clear the web cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Maui.Controls;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views.Address;
using Nfield.Capi.Client.Maui.Views.Appointments;
using Nfield.Capi.Client.Maui.Views.Location;
using Nfield.Capi.Client.Maui.Views.Quota;
using Nfield.Capi.Client.Maui.Views.Root;
using Nfield.Capi.Client.Maui.Views.SamplingPoint;
using Nfield.Capi.Client.Maui.Views.Settings;

namespace Nfield.Capi.Client.Maui.Views
{
    [ExcludeFromCodeCoverage]
    public class NavigationPagesDictionary : INavigationPagesList
    {
        /// <summary>
        /// Each id maps to a distinct page type, so the reverse search in GetKey finds at most one
        /// entry.
        /// </summary>
        internal readonly IDictionary<NavigationItemId, Type> InternalDictionary;
        private readonly IEnvironmentFuncs _environmentFuncs;

        public NavigationPagesDictionary(
            IEnvironmentFuncs environmentFuncs
        )
        {
            _environmentFuncs = environmentFuncs;
            InternalDictionary = new Dictionary<NavigationItemId, Type>
            {
                { NavigationItemId.About, typeof(AboutPage) },
                { NavigationItemId.Settings, typeof(SettingsTabbedPage) },
                { NavigationItemId.SignIn, typeof(SignInPage) },
                { NavigationItemId.WebUI, typeof(WebUIPage) },
                { NavigationItemId.Root, typeof(RootTabbedPage) },
                { NavigationItemId.Quota, typeof(QuotaListViewPage) },
                { NavigationItemId.SamplingPoints, typeof(SamplingPointListPage) },
                { NavigationItemId.Addresses, typeof(AddressListPage) },
                { NavigationItemId.AddressDetails, typeof(AddressDetailsPage) },
                { NavigationItemId.AddressResponseCode, typeof(AddressResponseCodePage) },
                { NavigationItemId.Syncing, typeof(RootSyncingPage) },
                { NavigationItemId.CreateAppointment, typeof(CreateAppointmentPage) },
                { NavigationItemId.EndInterview, typeof(EndInterviewPage) },
                { NavigationItemId.Location, typeof(LocationValidationViewPage) }
            };
        }

        public NavigationItemId GetKey(NavigationPage value)
        {
            // A null page or a null current page gives a null type, which matches no entry.
            var classType = value?.CurrentPage?.GetType();
            var pages = InternalDictionary.Where(k => k.Value == classType);
            // Any unmatched type, including the null case, falls back to Syncing instead of
            // failing.
            return pages.Count() > 0 ? pages.FirstOrDefault().Key : NavigationItemId.Syncing;
        }

        public NavigationPage GetPage(NavigationItemId key)
        {
            if (InternalDictionary.TryGetValue(key, out var type))
            {
                return CreateNavigationPage(type);
            }
            // Ids that are absent from the map return null and no page is created.
            return null;
        }

        public void DisposeWebUIPage(NavigationPage curentPage)
        {
            // Only a page whose current page type maps to WebUI gets disposed here.
            if (curentPage != null && GetKey(curentPage) == NavigationItemId.WebUI)
            {
                (curentPage.RootPage as WebUIPage)?.Dispose();
                // Clearing the cache is skipped when no environment functions were supplied.
                _environmentFuncs?.ClearWebCache();
            }
        }

        private static NavigationPage CreateNavigationPage(Type type)
        {
            // The page is resolved by its runtime type as a Page, and a null result reaches
            // GetPage's caller as null.
            var rootpage = DependencyResolverProvider.Current.Resolve<Page>(type);
            if (rootpage != null)
            {
                // The wrapper takes the root page's title at creation time.
                return new NavigationPage(rootpage)
                {
                    Title = rootpage.Title
                };
            }
            return null;
        }
    }
}
