/*
 * Drives app navigation on a flyout page. NavigateTo replaces the Detail with the NavigationPage
 * that the page list returns for an id, while PushAsync and PopAsync stack pages onto the current
 * Detail, either modally or not. Non-modal pushes made while a page of type RootTabbedPage sits at
 * the bottom of the stack are recorded with their parameters. The Popped handler removes those
 * records, and loading the Root id again replays them. Pop and back handling read
 * CurrentNavigationPage, which is set only by a load or a push.
 */
using CommunityToolkit.Maui.Views;
using TordeRia;
using TordeRia.DependencyInjection;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Services;
using Nfield.Capi.Client.Maui.Models;
using Serilog;
using Plugin.Maui.Calendar.Controls;

namespace Nfield.Capi.Client.Maui.Views
{
    public partial class MainNavigationPage : FlyoutPage, IMainNavigationPage
    {
        /// <summary>
        /// Source of pages by id; it also maps a page back to its id and disposes web UI pages.
        /// </summary>
        private readonly INavigationPagesList _pageItems;
        private readonly ILogger _logger;
        /// <summary>
        /// The Detail page as last seen by a load or push; it is null until then.
        /// </summary>
        internal NavigationPage CurrentNavigationPage;
        /// <summary>
        /// Exposes the live record of pushes onto the root tabbed page, not a copy.
        /// </summary>
        public Dictionary<NavigationItemId, dynamic> RootPageNavigationStack { get => _rootPageNavigationStack; }

        /// <summary>
        /// Matched as a substring of InvalidOperationException messages to tell which push failures
        /// are tolerated.
        /// </summary>
        private const string LoadPageError = "Page must not already have a parent.";
        /// <summary>
        /// Maps each id to its push parameters for pages pushed over RootTabbedPage; replayed when
        /// Root loads.
        /// </summary>
        private readonly Dictionary<NavigationItemId, dynamic> _rootPageNavigationStack = new Dictionary<NavigationItemId, dynamic>();
        public MainNavigationPage(
            ILogger logger,
            ISettingsManager settingsManager,
            INavigationPagesList navigationPagesDictionary)
        {
            logger.ArgumentNotNull(nameof(logger));
            navigationPagesDictionary.ArgumentNotNull(nameof(navigationPagesDictionary));
            settingsManager.ArgumentNotNull(nameof(settingsManager));

            _logger = logger.ForContext(GetType());
            _pageItems = navigationPagesDictionary;

            InitializeComponent();
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;

            // Registers this instance as the resolved IMainNavigationPage, replacing any earlier
            // binding, so services resolving the interface get the latest page.
            DependencyResolverProvider.Current.AddBindings(new InstanceBinder<IMainNavigationPage>(this) { ReplaceExistingBinding = true });
        }

        public async Task NavigateTo(NavigationItemId pageId)
        {
            await NavigateTo(pageId, null).ConfigureAwait(true);
        }

        public async Task NavigateTo(NavigationItemId pageId, dynamic parameters)
        {
            // The outgoing Detail's web UI page is disposed before the new Detail is loaded.
            _pageItems.DisposeWebUIPage(CurrentNavigationPage);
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

        public void SetHasNavigationBar(BindableObject page, bool value)
        {
            NavigationPage.SetHasNavigationBar(page, value);
        }

        private async Task LoadFormsPageAsync(NavigationItemId id, dynamic parameters)
        {
            // Detail may only be set on the UI thread, so calls from other threads are marshalled
            // through the dispatcher. The parameters are passed as object so the call is bound
            // when compiled and the dispatched work is a plain Task, not a dynamic result.
            if (Dispatcher.IsDispatchRequired)
            {
                await Dispatcher.DispatchAsync(async () => await LoadFormsPageAuxAsync(id, (object)parameters));
            }
            else
            {
                await LoadFormsPageAuxAsync(id, parameters);
            }
        }

        private async Task LoadFormsPageAuxAsync(NavigationItemId id, dynamic parameters)
        {
            _logger.Debug($"Loading Forms Page {id}");
            NavigationPage newPage = _pageItems.GetPage(id);
            // An unknown id yielding null leaves Detail and the flyout unchanged.
            if (newPage != null)
            {
                // Parameters reach the page only if it implements IExtraInit; null parameters skip
                // initialization.
                if (parameters != null && newPage.CurrentPage is IExtraInit)
                {
                    (newPage.CurrentPage as IExtraInit).Initialize(parameters);
                }

                Detail = newPage;
                // Read back from Detail so later pushes and pops act on the new page.
                CurrentNavigationPage = (NavigationPage)Detail;

                if (id == NavigationItemId.Root)
                {
                    // Popped events from this root prune the record as pages leave.
                    CurrentNavigationPage.Popped += PagePopped;
                    // The record is copied and cleared first because each replayed push adds its
                    // entry back, and Add on a key still present would throw. Example: with A and
                    // B recorded, the copy holds A and B, the dictionary empties, and pushing A
                    // then B refills it, provided the new root's bottom page is a RootTabbedPage.
                    List<KeyValuePair<NavigationItemId, dynamic>> rootPageNavigationStackTemp = new List<KeyValuePair<NavigationItemId, dynamic>>();
                    rootPageNavigationStackTemp.AddRange(_rootPageNavigationStack.ToList());
                    _rootPageNavigationStack.Clear();
                    foreach (var navStackItem in rootPageNavigationStackTemp)
                    {
                        try
                        {
                            await PushFormsPageAsync(navStackItem.Key, false, navStackItem.Value).ConfigureAwait(true);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            // A push failing with the parent error is skipped so the rest of the
                            // replay continues; any other failure propagates.
                            if (!ioe.Message.Contains(LoadPageError))
                                throw;
                        }
                    }
                }
                // Closes the flyout once the new Detail is in place.
                IsPresented = false;
            }
        }

        private void PagePopped(object sender, NavigationEventArgs e)
        {
            // Only pops made with no modal page open count as leaving the root stack; the popped
            // page is mapped back to its id.
            if (CurrentNavigationPage.Navigation.ModalStack.Count == 0)
            {
                NavigationItemId key = _pageItems.GetKey((NavigationPage)e.Page);
                _rootPageNavigationStack.Remove(key);
            }
        }

        private async Task PushFormsPageAsync(NavigationItemId id, bool modal, dynamic parameters)
        {
            _logger.Debug($"Pushing Forms Page {id} modal: {modal}");
            NavigationPage newPage = _pageItems.GetPage(id);
            if (newPage != null && parameters != null && newPage.CurrentPage is IExtraInit)
            {
                (newPage.CurrentPage as IExtraInit).Initialize(parameters);
            }

            // Pushes go onto the current Detail, whatever the last load set it to.
            CurrentNavigationPage = (NavigationPage)Detail;

            if (!modal)
            {
                if (CurrentNavigationPage.Navigation.NavigationStack.Count > 0)
                {
                    var currentStackPage = CurrentNavigationPage.Navigation.NavigationStack;
                    // Pages are matched by type name, so only stacks whose bottom page is named
                    // RootTabbedPage are recorded. Dictionary.Add throws ArgumentException if the
                    // id is already recorded, and the entry is added before the push, so it stays
                    // even if the push fails.
                    if (currentStackPage.Any() && currentStackPage[0].GetType().Name.Equals("RootTabbedPage"))
                    {
                        _rootPageNavigationStack.Add(id, parameters);
                    }
                }
            }

            try
            {
                await PushFormsPageAsync(modal, newPage).ConfigureAwait(true);
            }
            catch (InvalidOperationException ioe)
            {
                if (!ioe.Message.Contains(LoadPageError))
                    throw;

                // On the parent error the push is retried once after three seconds; a second
                // failure propagates to the caller.
                await Task.Delay(3000).ConfigureAwait(true);
                await PushFormsPageAsync(modal, newPage).ConfigureAwait(true);
            }

            IsPresented = false;
        }

        private async Task PushFormsPageAsync(bool modal, NavigationPage newPage)
        {
            // Both kinds of push run without animation.
            if (modal)
            {
                await CurrentNavigationPage.Navigation.PushModalAsync(newPage, false).ConfigureAwait(true);
            }
            else
            {
                await CurrentNavigationPage.Navigation.PushAsync(newPage, false).ConfigureAwait(true);
            }
        }


        private async Task PopFormsPageAsync(ViewResult result, bool modal)
        {
            try
            {
                // A modal pop with no modal page open falls through to a plain pop.
                if (modal && CurrentNavigationPage.Navigation.ModalStack.Count > 0)
                {
                    await CurrentNavigationPage.Navigation.PopModalAsync(false).ConfigureAwait(true);
                }
                else if (CurrentNavigationPage.Navigation.NavigationStack.Count > 0)
                {
                    await CurrentNavigationPage.Navigation.PopAsync(false).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // Pop failures are logged and swallowed so the result is still delivered below.
                _logger.Error(ex, "Error popping page");
            }

            // After the pop, the page now showing gets the result if it implements IExpectResult.
            if (CurrentNavigationPage.CurrentPage is IExpectResult expectResult)
            {
                await expectResult.ProcessResultAsync(result).ConfigureAwait(true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var modal = CurrentNavigationPage.Navigation.ModalStack.Count > 0;

            // The non-short-circuit | evaluates both operands; the press is handled here when more
            // than the root is stacked or a modal page is open.
            if (CurrentNavigationPage.Navigation.NavigationStack.Count > 1 | modal)
            {
                // Not awaited, because the override must return synchronously; the pop runs on and
                // its null result goes to any IExpectResult page.
                PopAsync(null, modal);
                return true;
            }

            // With only the root page and no modal page, the platform default handles back.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// These explicit interface members forward to the Page dialog methods.
        /// </summary>
        Task IMainNavigationPage.DisplayAlert(string tittle, string text, string buttonCancel) => base.DisplayAlert(tittle, text, buttonCancel);
        Task<bool> IMainNavigationPage.DisplayAlert(string tittle, string text, string buttonOk, string buttonCancel) => base.DisplayAlert(tittle, text, buttonOk, buttonCancel);
        Task<string> IMainNavigationPage.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons) => base.DisplayActionSheet(title, cancel, destruction, buttons);

    }
}
