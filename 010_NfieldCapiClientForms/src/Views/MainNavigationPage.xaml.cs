/*
 * Hosts the app's navigation in a flyout page whose detail area shows one NavigationPage at a
 * time, taken from _pageItems by NavigationItemId. NavigateTo replaces the detail page, while
 * PushAsync and PopAsync work on the navigation and modal stacks of that detail page. Optional
 * parameters reach a page's root through IExtraInit before it is shown, and a pop hands its
 * ViewResult to the page that becomes current if it implements IExpectResult.
 * CurrentNavigationPage is set only when a page is loaded or pushed, so PopAsync and PopAllAsync
 * need one of those calls to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Models;
using TordeRia.DependencyInjection;
using Serilog;
using Xamarin.Forms;

namespace Nfield.Capi.Client.Forms.Views
{
    [DesignTimeVisible(false)]
    public partial class MainNavigationPage : FlyoutPage, IMainNavigationPage
    {
        private readonly INavigationPagesList _pageItems;
        private readonly ILogger _logger;
        /// <summary>
        /// Tracks the detail NavigationPage whose stacks receive pushes and pops; it stays null
        /// until a page is loaded or pushed.
        /// </summary>
        internal NavigationPage CurrentNavigationPage;

        public MainNavigationPage(ILogger logger, ISettingsManager settingsManager, INavigationPagesList navigationPagesDictionary)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(navigationPagesDictionary, nameof(navigationPagesDictionary));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            
            _logger = logger.ForContext(GetType());
            _pageItems = navigationPagesDictionary;

            // The quota page is switched on only when the setting is true; otherwise the list is
            // left as it was.
            if (settingsManager.GetBool(SettingKey.IsQuotaEnabled))
            {
                navigationPagesDictionary.SetQuotaPage(true);
            }

            InitializeComponent();
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            // Registers this instance as IMainNavigationPage, replacing any earlier binding, so
            // resolving the interface later returns this page.
            DependencyResolverProvider.Current.AddBindings(
                new InstanceBinder<IMainNavigationPage>(this)
                {
                    ReplaceExistingBindings = true
                }
            );
        }

        public async Task NavigateTo(NavigationItemId pageId)
        {
            await NavigateTo(pageId, null).ConfigureAwait(true);
        }

        public async Task NavigateTo(NavigationItemId pageId, dynamic parameters)
        {
            // Called before the page for pageId is fetched and shown as the new detail.
            _pageItems.DisposeWebUIPage(pageId);
            _logger.Debug($"Navigating to {pageId}");
            await LoadFormsPageAsync(pageId, parameters).ConfigureAwait(true);
        }
        
        public async Task PushAsync(NavigationItemId pageId, bool modal)
        {
            _logger.Debug($"Pushing page {pageId}, modal {modal}");
            await PushFormsPageAsync(pageId, modal, null).ConfigureAwait(true);
        }

        public async Task PushAsync(NavigationItemId pageId, bool modal, dynamic parameters)
        {
            _logger.Debug($"Pushing page {pageId}, modal {modal}");
            await PushFormsPageAsync(pageId, modal, parameters).ConfigureAwait(true);
        }

        public async Task PopAsync(ViewResult result, bool modal)
        {
            _logger.Debug("Popping page");
            await PopFormsPageAsync(result, modal).ConfigureAwait(true);
        }

        public async Task PopAllAsync()
        {
            // Pops down to the root page, without animation, and then empties the modal stack. A
            // stack holding three pages takes two pops.
            while (CurrentNavigationPage.Navigation.NavigationStack.Count > 1)
                await CurrentNavigationPage.Navigation.PopAsync(false).ConfigureAwait(true);

            while (CurrentNavigationPage.Navigation.ModalStack.Count > 0)
                await CurrentNavigationPage.Navigation.PopModalAsync(false).ConfigureAwait(true);
        }

        public void SetHasNavigationBar(BindableObject page, bool value)
        {
            NavigationPage.SetHasNavigationBar(page, value);
        }

        private async Task RefreshLastPageAsync()
        {
            NavigationItemId pageId;

            // Runs only when the page on top is itself a NavigationPage registered in _pageItems.
            // The instance the list returns for that key is inserted beneath it, and the top page
            // is popped, so the stack ends with that instance.
            if (CurrentNavigationPage.CurrentPage is NavigationPage &&
                _pageItems.TryGetKey((NavigationPage)CurrentNavigationPage.CurrentPage, out pageId))
            {
                var freshPage = _pageItems[pageId];

                CurrentNavigationPage.Navigation.InsertPageBefore(freshPage, CurrentNavigationPage.CurrentPage);
                await CurrentNavigationPage.PopAsync().ConfigureAwait(false);
            }
        }

        private async Task LoadFormsPageAsync(NavigationItemId id, dynamic parameters)
        {
            _logger.Debug($"Loading Forms Page {id}");

            var newPage = _pageItems[id];

            // An id with no page changes nothing and leaves the flyout in its current open or
            // closed state.
            if (newPage != null)
            {
                // Parameters go only to a root page implementing IExtraInit; otherwise they are
                // dropped.
                if (parameters != null && newPage.CurrentPage is IExtraInit)
                {
                    var extraInit = newPage.CurrentPage as IExtraInit;
                    extraInit.Initialize(parameters);
                }

                Detail = newPage;
                CurrentNavigationPage = (NavigationPage)Detail;
                // Closes the flyout menu after the detail page is swapped.
                IsPresented = false;
            }
        }

        private async Task PushFormsPageAsync(NavigationItemId id, bool modal, dynamic parameters)
        {
            _logger.Debug($"Pushing Forms Page {id} modal: {modal}");

            var newPage = _pageItems[id];

            if (parameters != null && newPage != null && newPage.CurrentPage is IExtraInit)
            {
                var extraInit = newPage.CurrentPage as IExtraInit;
                extraInit.Initialize(parameters);
            }

            // Re-reads Detail so the push targets the detail page now on screen, even if
            // CurrentNavigationPage was never set.
            CurrentNavigationPage = (NavigationPage)Detail;
            var navigationStack = NavigationStackList(CurrentNavigationPage.Navigation.NavigationStack.GetEnumerator());

            navigationStack.AddRange(NavigationStackList(CurrentNavigationPage.Navigation.ModalStack.GetEnumerator()));

            // Pushes only when no NavigationPage with the same Id is already on either stack, so
            // repeating a push of one id is ignored. The flyout is still closed afterwards.
            if (newPage != null && !navigationStack.Exists(e => e.Id == newPage.Id))
            {
                try
                {
                    await PushFormsPageAsync(modal, newPage).ConfigureAwait(true);
                }
                catch (InvalidOperationException exc)
                {
                    // On this parent error, waits three seconds and tries once more; a second
                    // failure, or any other InvalidOperationException, propagates to the caller.
                    if (exc.Message.Contains("Page must not already have a parent."))
                    {
                        await Task.Delay(3000).ConfigureAwait(true);
                        await PushFormsPageAsync(modal, newPage).ConfigureAwait(true);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            IsPresented = false;
        }

        private async Task PushFormsPageAsync(bool modal, NavigationPage newPage)
        {
            if (modal)
            {
                await CurrentNavigationPage.Navigation.PushModalAsync(newPage).ConfigureAwait(true);
            }
            else
            {
                await CurrentNavigationPage.Navigation.PushAsync(newPage).ConfigureAwait(true);
            }
        }

        private async Task PopFormsPageAsync(ViewResult result, bool modal)
        {
            if (modal)
            {
                // For a modal pop, the top page of the current stack is refreshed first, and only
                // then is the modal page removed.
                await RefreshLastPageAsync().ConfigureAwait(true);
                await CurrentNavigationPage.Navigation.PopModalAsync().ConfigureAwait(true);
            }
            else
            {
                await CurrentNavigationPage.Navigation.PopAsync().ConfigureAwait(true);
            }

            // After the pop, the page now current receives the result only if it implements
            // IExpectResult.
            var newCurrentPage = CurrentNavigationPage.CurrentPage as IExpectResult;

            if (newCurrentPage != null)
            {
                await newCurrentPage.ProcessResultAsync(result).ConfigureAwait(true);
            }
        }

        private static List<NavigationPage> NavigationStackList(IEnumerator enumerator)
        {
            var navigationStack = new List<NavigationPage>();

            while (enumerator.MoveNext())
            {
                // Compares exact types, so pages whose type derives from NavigationPage are left
                // out of the list, and so are not seen by the duplicate check.
                if (enumerator.Current.GetType() == typeof(NavigationPage))
                {
                    navigationStack.Add((NavigationPage)enumerator.Current);
                }
            }
            return navigationStack;
        }

        public void SetQuotaPage(bool old)
        {
            // Passes the flag straight to the page list.
            _pageItems.SetQuotaPage(old);
        }
    }
}
