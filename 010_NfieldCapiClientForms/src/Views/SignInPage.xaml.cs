/*
 * A Xamarin.Forms sign-in page that collects a domain, user name and password, checks that none is
 * empty, and passes a SignInParameter to an async command that wraps the injected sign-in
 * function. Each time the page appears it first runs a privacy-policy and permissions dialog
 * sequence. It then runs AppearingCommand, which prefills the fields from the last signed-in user
 * or from device settings and starts sign-in by itself if the view model already holds a password.
 * Sign-in results come back through OnSignInCommandProcessed, which lets the view model react
 * first and may then retry against the server. The view model is the binding context and holds the
 * state shared by the commands and the UI handlers.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels;
using TordeRia;
using TordeRia.DependencyInjection;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : ContentPage
    {
        #region Members

        /// <summary>
        /// Created in the constructor and set as BindingContext; the commands, event handlers and
        /// back-button logic all read and write sign-in state through it.
        /// </summary>
        internal readonly SignInViewModel _viewModel;
        /// <summary>
        /// Copies of the XAML-named entries, assigned after InitializeComponent; validation and the
        /// focus handlers work on these references.
        /// </summary>
        internal Entry _domainEntry;
        internal Entry _userNameEntry;
        internal Entry _passwordEntry;
        private readonly IDialogs _dialogs;
        private readonly IPermissionsManager _permissionsManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IEnvironmentFuncs _environmentFuncs;
        private readonly ILogger _logger;
        /// <summary>
        /// Set while the dialog sequence in CheckPrivacyPermissionsAndUrl is awaiting, so an
        /// OnAppearing that arrives meanwhile skips the sequence instead of stacking a second set
        /// of dialogs.
        /// </summary>
        internal bool _dialogsFlowOnProgress;

        #endregion

        internal ICommand SignInCommand { get; set; }
        internal ICommand AppearingCommand { get; set; }

        #region Constructors

        /// <summary>
        /// Parameterless constructor: resolves every dependency from the global resolver and
        /// delegates to the injecting constructor.
        /// </summary>
        public SignInPage()
            : this(
                DependencyResolverProvider.Current.Resolve<ILogger>(),
                DependencyResolverProvider.Current.Resolve<IDialogs>(),
                DependencyResolverProvider.Current.Resolve<IPermissionsManager>(),
                DependencyResolverProvider.Current.Resolve<ISettingsManager>(),
                DependencyResolverProvider.Current.Resolve<ICommandFactory>(),
                DependencyResolverProvider.Current.Resolve<ISignInFunction>(),
                DependencyResolverProvider.Current.Resolve<ISyncHistoryRepository>(),
                DependencyResolverProvider.Current.Resolve<IDeviceInformation>(),
                DependencyResolverProvider.Current.Resolve<IUiUtilities>(),
                DependencyResolverProvider.Current.Resolve<IUsersRepository>(),
                DependencyResolverProvider.Current.Resolve<ICurrentUser>(),
                DependencyResolverProvider.Current.Resolve<IEnvironmentFuncs>())
        {
        }



        internal SignInPage(ILogger logger, IDialogs dialogs, IPermissionsManager permissionsManager,
            ISettingsManager settingsManager, ICommandFactory commandFactory, ISignInFunction signInFunction,
            ISyncHistoryRepository syncHistoryRepository, IDeviceInformation deviceInformation,
            IUiUtilities uiUtilities, IUsersRepository usersRepository, ICurrentUser currentUser,
            IEnvironmentFuncs environmentFuncs)
        {
            // Every dependency is checked before any is stored, so a missing registration fails
            // here rather than later inside a command.
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(dialogs, "dialogs");
            Ensure.ArgumentNotNull(permissionsManager, "permissionsManager");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(signInFunction, "signInFunction");
            Ensure.ArgumentNotNull(syncHistoryRepository, "syncHistoryRepository");
            Ensure.ArgumentNotNull(deviceInformation, "deviceInformation");
            Ensure.ArgumentNotNull(uiUtilities, "uiUtilities");
            Ensure.ArgumentNotNull(usersRepository, "usersRepository");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(environmentFuncs, "environmentFuncs");

            // Must run before the entry assignments below; the XAML-generated fields are null
            // until it has run.
            InitializeComponent();

            _logger = logger.ForContext(GetType());

            _dialogs = dialogs;
            _permissionsManager = permissionsManager;
            _settingsManager = settingsManager;
            _environmentFuncs = environmentFuncs;
            // The view model receives the page-scoped logger, not the raw one passed in.
            _viewModel = new SignInViewModel(_logger, _dialogs, _settingsManager, signInFunction,
                syncHistoryRepository,
                deviceInformation, uiUtilities, currentUser);

            BindingContext = _viewModel;

            _domainEntry = domainEntry;
            _userNameEntry = userNameEntry;
            _passwordEntry = passwordEntry;

            // Sign-in runs signInFunction.ExecuteAsync with a SignInParameter, and the resulting
            // AuthenticationResult is handed to OnSignInCommandProcessed.
            SignInCommand = commandFactory.CreateAsync<SignInParameter, AuthenticationResult>(_viewModel,
                nameof(SignInCommand),
                signInFunction.ExecuteAsync, OnSignInCommandProcessed, true, true);

            AppearingCommand = commandFactory.CreateAsync<object, bool>(_viewModel,
                nameof(AppearingCommand),
                async e =>
                {
                    _logger.Debug($"Running {nameof(AppearingCommand)} params: {e}");

                    uiUtilities.UpdateSignOutButtonStatus();

                    // The last signed-in user's domain and name are restored only when no user is
                    // current; the repository read runs on the thread pool.
                    if (currentUser.UserName == null)
                    {
                        await Task.Run(() =>
                        {
                            var lastSignedInUser = usersRepository.LastSignedInUser;
                            if (lastSignedInUser != null)
                            {
                                _viewModel.DomainName = lastSignedInUser.DomainName;
                                _viewModel.UserName = lastSignedInUser.UserName;
                            }
                        });
                    }

                    // In device sign-in mode the stored server user name replaces any name
                    // restored above.
                    if (_settingsManager.GetBool(SettingKey.SignInDeviceUriSet))
                    {
                        _viewModel.DeviceSignIn = true;
                        _viewModel.UserName = _settingsManager.GetSetting(SettingKey.ServerUserName);
                    }

                    _viewModel.CheckRebootAutoSignIn();

                    // If the view model holds a password at this point, for instance after
                    // CheckRebootAutoSignIn, sign-in starts without a button press. It is posted
                    // to the main thread using the existing SignInParam.
                    if (!string.IsNullOrEmpty(_viewModel.Password))
                    {
                        Device.BeginInvokeOnMainThread(() => { SignInCommand.Execute(_viewModel.SignInParam); });
                    }


                    return true;
                }, p =>
                {
                }, false, false);
        }

        /// <summary>
        /// The view model processes the result first. After that, UnknownError and
        /// UnknownServerError offer a retry dialog, and OfflineServerAuthentication goes straight
        /// to server sign-in. Every other status ends here. ConfigureAwait(false) means the
        /// follow-up may not run on the UI thread.
        /// </summary>
        internal async Task OnSignInCommandProcessed(AuthenticationResult result)
        {
            await _viewModel.OnSignInCommandProcessed(result).ConfigureAwait(false);
            switch (result.Status)
            {
                case AuthenticationStatus.UnknownError:
                case AuthenticationStatus.UnknownServerError:
                    await ShowRetryOnServer().ConfigureAwait(false);
                    break;
                case AuthenticationStatus.OfflineServerAuthentication:
                    TryAutoSignInOnServer();
                    break;
                case AuthenticationStatus.Succeeded:
                    break;
                case AuthenticationStatus.Failed:
                    break;
                case AuthenticationStatus.NoSyncHistory:
                    break;
            }
        }

        /// <summary>
        /// Calls the base appearing logic without running this page's dialog flow or
        /// AppearingCommand.
        /// </summary>
        internal void CallOnAppearing()
        {
            base.OnAppearing();
        }

        #endregion

        #region PageView

        /// <summary>
        /// Order matters: the soft-keyboard mode is set to resize, the permission and server
        /// dialogs finish, and only then are the fields prefilled and auto sign-in attempted.
        /// ConfigureAwait(true) keeps the continuation on the UI thread.
        /// </summary>
        protected override async void OnAppearing()
        {
            WindowSoftInputModeAdjustManager.SetResize();
            await CheckPrivacyPermissionsAndUrl().ConfigureAwait(true);
            AppearingCommand.Execute(null);
        }

        /// <summary>
        /// Restores pan mode so other pages are not laid out with resize behaviour.
        /// </summary>
        protected override void OnDisappearing()
        {
            WindowSoftInputModeAdjustManager.SetPan();
        }

        internal async Task CheckPrivacyPermissionsAndUrl()
        {
            _logger.Debug("Checking Privacy Policy Permissions And Url");
            // This first permission check runs even when the guard below skips the flow.
            var allPermissionsGranted = await _permissionsManager.HasAllPermissionsGranted().ConfigureAwait(true);
            if (!_dialogsFlowOnProgress)
            {
                _dialogsFlowOnProgress = true;
                if (App.Distribution == AppDistribution.China &&
                    !_settingsManager.GetBool(SettingKey.ChinaPrivacyPolicyAccepted))
                {
                    await _dialogs.ShowChinaPrivacyPolicy().ConfigureAwait(true);
                }

                // When permissions are missing, an explanation dialog is shown first and then the
                // system request dialogs. The China distribution uses its own explanation text.
                if (allPermissionsGranted == false)
                {
                    if (App.Distribution == AppDistribution.China)
                    {
                        await _dialogs.ShowChinaPermissionsRequired().ConfigureAwait(true);
                    }
                    else
                    {
                        await _dialogs.ShowPermissionsRequired().ConfigureAwait(true);
                    }

                    await _permissionsManager.ShowRequestPermissionsDialogs().ConfigureAwait(true);
                }

                // Permissions are checked again after the requests. If they are still denied, the
                // user is sent to settings; only when they are all granted is a missing API URI
                // reported.
                allPermissionsGranted = await _permissionsManager.HasAllPermissionsGranted().ConfigureAwait(true);
                if (!allPermissionsGranted)
                {
                    await _dialogs.ShowPermissionsGoSettings().ConfigureAwait(true);
                }
                else if (_settingsManager.GetApiUri() == null)
                {
                    await _dialogs.ShowNetworkServerRequired().ConfigureAwait(true);
                }

                // The flag is cleared and base.OnAppearing is called only by the call that
                // actually ran the flow.
                _dialogsFlowOnProgress = false;
                base.OnAppearing();
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Undoes the suffix added by CheckValues: a placeholder of "Domain" plus a space and the
        /// required text returns to "Domain" when the field gains focus.
        /// </summary>
        internal void EntryFocused(object sender, FocusEventArgs e)
        {
            (sender as Entry).Style = (Style) Application.Current.Resources["EntryFocused"];
            (sender as Entry).Placeholder =
                (sender as Entry).Placeholder.Replace(" " + StringResources.signin_required, "");
        }

        /// <summary>
        /// Restores the normal style. It also re-masks the password, whichever entry lost focus.
        /// </summary>
        internal void EntryUnfocused(object sender, FocusEventArgs e)
        {
            (sender as Entry).Style = (Style) Application.Current.Resources["Entry"];
            _passwordEntry.IsPassword = true;
        }

        /// <summary>
        /// The password is shown only while the button is held; release and any unfocus mask it
        /// again.
        /// </summary>
        internal void ShowPasswordButtonPressed(object sender, EventArgs e)
        {
            (sender as ImageButton).Source = ImageSource.FromFile("ic_signin_show_password_on.png");
            _passwordEntry.IsPassword = false;
        }

        internal void ShowPasswordButtonReleased(object sender, EventArgs e)
        {
            (sender as ImageButton).Source = ImageSource.FromFile("ic_signin_show_password.png");
            _passwordEntry.IsPassword = true;
        }

        internal void BackToRegularSignInButtonClick(object sender, EventArgs e)
        {
            _viewModel.BackToRegularSignIn();
        }

        /// <summary>
        /// Builds a new SignInParameter from the entries on every click. The password is masked in
        /// the log, and the command runs only when all three fields are filled.
        /// </summary>
        internal void SignInButtonClick(object sender, EventArgs e)
        {
            _logger.Debug("SignIn Button Clicked with params domain:" + _domainEntry.Text + "  user:" +
                             _userNameEntry.Text + " password:******");
            // The previous error message is cleared before validation, so a stale error is not
            // left showing next to field highlighting.
            _viewModel.ErrorMessage = string.Empty;

            _viewModel.SignInParam = new SignInParameter
            {
                SignInToApp = _viewModel.SignInToApp,
                DomainName = _domainEntry.Text,
                UserName = _userNameEntry.Text,
                Password = _passwordEntry.Text
            };

            if (
                CheckValues()
            )
                SignInCommand.Execute(_viewModel.SignInParam);
        }

        internal async Task ShowRetryOnServer()
        {
            _logger.Debug("Showing retry on server dialog");
            // Accepting the dialog retries against the server; declining resets the sign-in
            // options in the view model.
            if ((await _dialogs.ShowRetrySignInOnServer().ConfigureAwait(false)))
            {
                TryAutoSignInOnServer();
            }
            else
            {
                _viewModel.ResetToDefaultSignInOptions();
            }
        }

        /// <summary>
        /// Switches to server sign-in and reuses the existing SignInParam, so credentials already
        /// entered are kept. If none exists, an empty parameter is sent.
        /// </summary>
        private void TryAutoSignInOnServer()
        {
            _logger.Debug("AutoSignInOnServer - Local SignIn failed. Trying to Authenticate on server");
            _viewModel.SignInToApp = false;
            if (_viewModel.SignInParam == null)
            {
                _viewModel.SignInParam = new SignInParameter();
            }

            _viewModel.SignInParam.SignInToApp = _viewModel.SignInToApp;
            SignInCommand.Execute(_viewModel.SignInParam);
        }

        #endregion

        #region Validation

        /// <summary>
        /// All three fields are checked, even after one fails, so every empty field is highlighted
        /// at once.
        /// </summary>
        private bool CheckValues()
        {
            _logger.Debug("Checking entries value");
            var flag = true;
            if (string.IsNullOrEmpty(_domainEntry.Text))
            {
                _domainEntry.Style = (Style) Application.Current.Resources["EntryError"];
                // The Contains test stops the suffix from being appended twice: a second click on
                // an empty field leaves "Domain" plus one suffix.
                if (!_domainEntry.Placeholder.Contains(StringResources.signin_required))
                    _domainEntry.Placeholder += " " + StringResources.signin_required;
                flag = false;
            }

            if (string.IsNullOrEmpty(_userNameEntry.Text))
            {
                _userNameEntry.Style = (Style) Application.Current.Resources["EntryError"];
                if (!_userNameEntry.Placeholder.Contains(StringResources.signin_required))
                    _userNameEntry.Placeholder += " " + StringResources.signin_required;
                flag = false;
            }

            if (string.IsNullOrEmpty(_passwordEntry.Text))
            {
                _passwordEntry.Style = (Style) Application.Current.Resources["EntryError"];
                if (!_passwordEntry.Placeholder.Contains(StringResources.signin_required))
                    _passwordEntry.Placeholder += " " + StringResources.signin_required;
                flag = false;
            }


            _logger.Debug($"Entries are valid: {flag}");
            return flag;
        }

        #endregion

        /// <summary>
        /// Returning true always consumes the back button, so the platform's default back
        /// navigation never runs from this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return BackButtonPressed();
        }

        internal bool BackButtonPressed()
        {
            // While the view model is busy, the back press is ignored.
            if (!_viewModel.IsBusy)
            {
                // Leaving regular sign-in while a device URI is configured switches back to device
                // mode and refills the entries from settings. In any other state the back press
                // quits the application.
                if (_settingsManager.GetBool(SettingKey.SignInDeviceUriSet) && !_viewModel.DeviceSignIn)
                {
                    _viewModel.DeviceSignIn = true;
                    _userNameEntry.Text = _settingsManager.GetSetting(SettingKey.ServerUserName);
                    _domainEntry.Text = _settingsManager.GetSetting(SettingKey.ServerDomain);
                }
                else
                {
                    _environmentFuncs.QuitApplication();
                }
            }

            return true;
        }
    }
}
