/*
 * Maps each navigation item id to either a page type or a cached NavigationPage, and creates pages
 * through the dependency resolver only when an id is first requested. TryGetValue turns a stored
 * Type into a NavigationPage that wraps the resolved page, and caches it in place of the type. For
 * several list and detail pages it builds a fresh wrapper on every lookup instead of returning the
 * cached one. SetQuotaPage chooses which quota page type the Quota id uses, and DisposeWebUIPage
 * puts the web UI entry back to its type once another id is navigated to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Views.Address;
using Nfield.Capi.Client.Forms.Views.Appointments;
using Nfield.Capi.Client.Forms.Views.Location;
using Nfield.Capi.Client.Forms.Views.Quota;
using Nfield.Capi.Client.Forms.Views.QuotaOld;
using Nfield.Capi.Client.Forms.Views.Root;
using Nfield.Capi.Client.Forms.Views.SamplingPoint;
using Nfield.Capi.Client.Forms.Views.Settings;
using TordeRia.DependencyInjection;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views
{
    public class NavigationPagesDictionary : INavigationPagesList, IReadOnlyDictionary<NavigationItemId, NavigationPage>
    {
        /// <summary>
        /// Each value is either a Type, meaning the page has not been created yet, or the
        /// NavigationPage cached for that id.
        /// </summary>
        internal readonly IDictionary<NavigationItemId, object> InternalDictionary;
        private readonly IEnvironmentFuncs _environmentFuncs;

        public NavigationPagesDictionary(IEnvironmentFuncs environmentFuncs)
        {
            _environmentFuncs = environmentFuncs;
            // Every id starts out holding a page type, so nothing is resolved until TryGetValue
            // asks for it.
            InternalDictionary = new Dictionary<NavigationItemId, object>
            {
                {NavigationItemId.About, typeof(AboutPage)},
                {NavigationItemId.Settings, typeof(SettingsTabbedPage)},
                {NavigationItemId.SignIn, typeof(SignInPage)},
                {NavigationItemId.WebUI, typeof(WebUIPage)},
                {NavigationItemId.Root, typeof(RootTabbedPage)},
                {NavigationItemId.Quota, typeof(QuotaListViewPage)},
                {NavigationItemId.SamplingPoints, typeof(SamplingPointListPage)},
                {NavigationItemId.Addresses, typeof(AddressListPage)},
                {NavigationItemId.AddressDetails, typeof(AddressDetailsPage)},
                {NavigationItemId.AddressResponseCode, typeof(AddressResponseCodePage)},
                {NavigationItemId.Syncing, typeof(RootSyncingPage)},
                {NavigationItemId.CreateAppointment, typeof(CreateAppointmentPage)},
                {NavigationItemId.EndInterview, typeof(EndInterviewPage)},
                {NavigationItemId.Location, typeof(LocationValidationViewPage)}
            };
        }

        /// <summary>
        /// Overwrites the Quota entry with a type even if a page is already cached, so the next
        /// lookup resolves the chosen page. For example, SetQuotaPage(true) followed by
        /// TryGetValue(Quota) yields a wrapper around QuotaOldTreeViewPage.
        /// </summary>
        public void SetQuotaPage(bool old)
        {
            if (old)
            {
                InternalDictionary[NavigationItemId.Quota] = typeof(QuotaOldTreeViewPage);
            }
            else
            {
                InternalDictionary[NavigationItemId.Quota] = typeof(QuotaListViewPage);
            }
        }

        /// <summary>
        /// Reverse lookup that matches on the runtime type of the current page, not on the
        /// reference. Ids that still hold a type can never match.
        /// </summary>
        public bool TryGetKey(NavigationPage value, out NavigationItemId key)
        {
            var classType = value?.CurrentPage?.GetType();

            var pages = InternalDictionary.Where(k => k.Value is NavigationPage);
            if (classType != null && pages.Any(k => (((NavigationPage) k.Value)).CurrentPage.GetType() == classType))
            {
                key = pages.First(k => (((NavigationPage) k.Value)).CurrentPage.GetType() == classType).Key;
                return true;
            }

            // About is assigned only to fill the out parameter, so callers must check the return
            // value.
            key = NavigationItemId.About;
            return false;
        }

        public bool TryGetValue(NavigationItemId key, out NavigationPage value)
        {
            if (InternalDictionary.TryGetValue(key, out object foundObject))
            {
                if (foundObject is NavigationPage page)
                {
                    //we need to check if we are in one of the special pages that have an internal state and
                    //should was presented each time
                    var t = page?.CurrentPage?.GetType();
                    // For these types a wrapper around a newly resolved page is returned. The new
                    // wrapper is not stored, so the old cached wrapper stays in the dictionary and
                    // reaches this branch again on every later lookup.
                    if (t == typeof(QuotaListViewPage) ||
                        t == typeof(QuotaOldTreeViewPage) ||
                        t == typeof(SamplingPointListPage) ||
                        t == typeof(AddressListPage) ||
                        t == typeof(AddressDetailsPage) ||
                        t == typeof(AddressResponseCodePage) ||
                        t == typeof(CreateAppointmentPage) ||
                        t == typeof(RootSyncingPage) ||
                        t == typeof(LocationValidationViewPage))
                    {
                        page.PopAsync().ConfigureAwait(true);
                        page.BindingContext=null;
                        value = CreateNavigationPage(t);
                    }
                    else
                    {
                        value = page;
                    }

                    return true;
                }

                //if we did not find a cached page we create one
                var foundType = foundObject as Type;
                // If a page is created it replaces the type, so later lookups take the cached
                // branch above.
                value = CreateNavigationPage(foundType);
                // When the resolver gives null the type is kept, so a later lookup tries again.
                // This call still returns true, with value set to null.
                InternalDictionary[key] = value ?? (object)foundType;
                return true;
            }

            value = null;
            return false;
        }

        public void DisposeWebUIPage(NavigationItemId keycurrentKey)
        {
            //if we are changing the webUI page, it should be disposed
            //this is a hack that prevents memory leaks in the webUi page, since
            //the map widget is known to cause them
            if (keycurrentKey != NavigationItemId.WebUI)
            {
                // Only a cached page is replaced. If the entry still holds the type, nothing has
                // been created and there is nothing to dispose.
                if (InternalDictionary[NavigationItemId.WebUI] is NavigationPage oldPage)
                {
                    //fix we have to remove the key and add a new key with a new reference
                    InternalDictionary[NavigationItemId.WebUI] = null;
                    // The entry is removed and added back holding the type, so the next WebUI
                    // lookup creates a new page rather than reusing the old one.
                    InternalDictionary.Remove(NavigationItemId.WebUI);
                    InternalDictionary.Add(NavigationItemId.WebUI, typeof(WebUIPage));

                    if (oldPage.RootPage is WebUIPage webUIPage)
                    {
                        webUIPage.Dispose();
                    }

                    // Clearing the web cache is skipped when no environment functions were
                    // supplied to the constructor.
                    _environmentFuncs?.ClearWebCache();
                }
            }
        }


        public NavigationPage this[NavigationItemId key]
        {
            get 
            {
                // The indexer goes through TryGetValue, so reading it creates and caches pages as
                // a side effect. It returns null instead of throwing when an id is missing or
                // creation fails.
                TryGetValue(key, out NavigationPage page);
                return page;
            }
        }

        public ICollection<NavigationItemId> Keys => InternalDictionary.Keys;

        public int Count => InternalDictionary.Count;

        IEnumerable<NavigationItemId> IReadOnlyDictionary<NavigationItemId, NavigationPage>.Keys => InternalDictionary.Keys;
        /// <summary>
        /// Ids that still hold a type yield null here.
        /// </summary>
        public IEnumerable<NavigationPage> Values => InternalDictionary.Values.Select(v => v as NavigationPage);

        public bool Contains(KeyValuePair<NavigationItemId, NavigationPage> item)
        {
            // Matches only when the exact cached page is stored for the key, so a pair is never
            // found for an id that still holds a Type.
            return InternalDictionary.Contains(new KeyValuePair<NavigationItemId, object>(item.Key, item.Value));
        }

        public bool ContainsKey(NavigationItemId key)
        {
            return InternalDictionary.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<NavigationItemId, NavigationPage>> GetEnumerator()
        {
            var iterator = InternalDictionary.GetEnumerator();
            while (iterator.MoveNext())
            {
                yield return new KeyValuePair<NavigationItemId, NavigationPage>(iterator.Current.Key,
                    iterator.Current.Value as NavigationPage);
            }
        }

        /// <summary>
        /// The non-generic enumerator yields the raw entries, including stored Types, unlike the
        /// generic one, which gives null for those.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return InternalDictionary.GetEnumerator();
        }

        /// <summary>
        /// Resolves a page of the given type and wraps it, copying the page's title onto the
        /// wrapper. Returns null when the resolver gives nothing.
        /// </summary>
        private static NavigationPage CreateNavigationPage(Type type)
        {
            var page = DependencyResolverProvider.Current.Resolve<Xamarin.Forms.Page>(type);

            if (page != null)
            {
                var ret = new NavigationPage(page) { Title = page.Title };
                return ret;
            }

            return null;
        }
    }
}
