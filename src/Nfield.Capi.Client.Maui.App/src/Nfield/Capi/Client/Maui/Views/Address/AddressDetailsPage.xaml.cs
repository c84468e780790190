/*
 * Backs a page for viewing and editing the free-text address details of the current user's
 * address. The constructor wires two commands through the command factory, and each appearance
 * builds a fresh view model and then runs AppearingCommand to load the stored details, falling
 * back once to a copied address held in settings. Saving first checks that the editor is not
 * empty, then stores the text under the current user's address, sampling point and survey ids and
 * pops the page with a Success result. Back pops with an Error result, and disappearing drops the
 * view model.
 */
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ViewModels.Address;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;

namespace Nfield.Capi.Client.Maui.Views.Address
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressDetailsPage : ContentPage, IBusiable
    {
        /// <summary>
        /// Replaced on every appearance and set to null on disappearing, so members that read it
        /// must cope with null.
        /// </summary>
        internal AddressDetailsViewModel ViewModel;

        private readonly ILogger _logger;
        private readonly IMainNavigationPage _mainNavigationPage;
        private readonly ISettingsManager _settingsManager;
        private readonly ICurrentUser _currentUser;

        internal ICommand SaveButtonCommand { get; }
        public ICommand AppearingCommand { get; }

        /// <summary>
        /// Delegates to the view model; with no view model it reads false and writes are ignored.
        /// </summary>
        public bool ShowBusy
        {
            get { return ViewModel != null && ViewModel.ShowBusy; }
            set { if (ViewModel != null) ViewModel.ShowBusy = value; }
        }

        bool IBusiable.IsBusy
        {
            get { return ViewModel != null && ViewModel.IsBusy; }
            set { if (ViewModel != null) ViewModel.IsBusy = value; }
        }


        public AddressDetailsPage(
            ILogger logger,
            IMainNavigationPage mainNavigation,
            ICommandFactory commandFactory,
            IGetAddressDetailsFunction getAddressDetailsFunction,
            ISaveAddressFunction saveAddressFunction,
            ISettingsManager settingsManager,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(mainNavigation, "mainNavigation");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(getAddressDetailsFunction, "getAddressDetailsFunction");
            Ensure.ArgumentNotNull(saveAddressFunction, "saveAddressFunction");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(currentUser, "currentUser");

            InitializeComponent();

            // Tags every log entry from this page with its runtime type.
            _logger = logger.ForContext(GetType());
            _mainNavigationPage = mainNavigation;
            _settingsManager = settingsManager;
            _currentUser = currentUser;

            AppearingCommand = commandFactory.Create(this, nameof(AppearingCommand), (e) =>
            {
                _logger.Debug("Running AppearingCommand");
                // Dereferences ViewModel without a null check, so it relies on OnAppearing having
                // built one first.
                ViewModel.AddressDetails = getAddressDetailsFunction.Execute();
                // Must follow the load, because the copied address is used only when the loaded
                // details are null.
                CheckCopyAddress();
                OnPropertyChanged("AddressDetails");
            });

            SaveButtonCommand = commandFactory.Create(this, nameof(SaveButtonCommand), async (e) =>
            {
                _logger.Debug("Running SaveButtonCommand");
                // The save reports whether an existing record was updated, so true yields the
                // message "Updated" and false yields "Created".
                var isUpdate = saveAddressFunction.Execute(new AddressIdentifier { AddressId = _currentUser.AddressId, SamplingPointId = _currentUser.SamplingPointId, SurveyId = _currentUser.SurveyId }, ViewModel.AddressDetails);
                var result = new ViewResult(ViewResultType.Success, (isUpdate) ? ("Updated") : ("Created"));
                await _mainNavigationPage.PopAsync(result, true).ConfigureAwait(false);
            });

            SetUpBindingContext();
        }

        protected override void OnAppearing()
        {
          (Application.Current as App.App)?.SetResize();
            // Rebuilt here because OnDisappearing set ViewModel to null, and AppearingCommand
            // would otherwise dereference null.
            SetUpBindingContext();
            // The load runs on a background task after a 200 ms delay instead of inside
            // OnAppearing itself.
            Task.Run(async () =>
            {
                await Task.Delay(200).ConfigureAwait(true);
                AppearingCommand.Execute(null);
            });
        }

        protected override void OnDisappearing()
        {
          (Application.Current as App.App)?.SetPan();
          ViewModel = null;
        }

        internal void SetUpBindingContext()
        {
            BindingContext = ViewModel = new AddressDetailsViewModel(_logger, _currentUser);
        }

        internal void SaveButtonTapped(object sender, EventArgs e)
        {
            // The command runs only when the editor holds text; otherwise CheckValues marks the
            // editor and nothing is saved.
            var validation = CheckValues();
            if (validation)
            {
                SaveButtonCommand.Execute(null);
            }
        }

        internal void BackButtonTapped(object sender, EventArgs e)
        {
            // Uses a null-conditional, so once the page has disappeared and ViewModel is null a
            // tap does nothing.
            ViewModel?.RootPage.PopAsync(new ViewResult(ViewResultType.Error, "Canceled"), true);
        }

        /// <summary>
        /// Strips the marker that CheckValues appended, so a placeholder "Address" + " " + marker
        /// returns to "Address" on focus.
        /// </summary>
        internal void EditorFocused(object sender, FocusEventArgs e)
        {
            (sender as Editor).Style = (Style)Application.Current.Resources["EditorFocused"];
            (sender as Editor).Placeholder = (sender as Editor).Placeholder.Replace(" " + StringResources.address_editor_required, "");
        }

        /// <summary>
        /// Restores the normal style even if the text is still empty; the error style comes back
        /// only on the next save attempt.
        /// </summary>
        internal void EditorUnfocused(object sender, FocusEventArgs e)
        {
            (sender as Editor).Style = (Style)Application.Current.Resources["Editor"];
        }

        private bool CheckValues()
        {
            _logger.Debug("Checking editor value");
            var valid = true;

            if (string.IsNullOrEmpty(AddressDetailsEditor.Text))
            {
                AddressDetailsEditor.Style = (Style)Application.Current.Resources["EntryError"];
                // The Contains check keeps repeated failed saves from appending the marker more
                // than once.
                if (!AddressDetailsEditor.Placeholder.Contains(StringResources.address_editor_required))
                {
                    AddressDetailsEditor.Placeholder = AddressDetailsEditor.Placeholder + " " + StringResources.address_editor_required;
                }
                valid = false;
            }

            _logger.Debug($"Editor text is valid: {valid}");
            return valid;
        }

        internal void CheckCopyAddress()
        {
            // Applies only when nothing is stored and the CopyAddress flag is on.
            if (ViewModel.AddressDetails == null && _settingsManager.GetBool(SettingKey.CopyAddress))
            {
                ViewModel.AddressDetails = _settingsManager.GetSetting(SettingKey.CopyAddressValue);
                // The stored value is overwritten right after it is taken, so a copied address is
                // applied at most once.
                _settingsManager.SetSetting(SettingKey.CopyAddressValue, string.Empty);
            }
        }
    }
}
