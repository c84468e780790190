/*
 * Code-behind for the sign-in screen. It builds a SignInViewModel from injected services, binds
 * it, and wires two async commands. When the page appears, it first runs a privacy and permissions
 * dialog flow. The appearing command then fills in the domain and user name and may start sign-in
 * automatically. The sign-in button checks the three entries before running the sign-in command.
 * The sign-in result is handed to the view model first, and some local failures are then retried
 * against the server. The back button either goes back to device sign-in or quits the app.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Maui.Views;

public partial class SignInPage : ContentPage
{
  /// <summary>
  /// Holds the values that the page and the sign-in command read and write: the credentials,
  /// SignInParam, SignInToApp, DeviceSignIn and IsBusy.
  /// </summary>
  internal readonly SignInViewModel _viewModel;
  /// <summary>
  /// Copies of the XAML-generated entries, assigned in the constructor after InitializeComponent.
  /// </summary>
  internal Entry _domainEntry;
  internal Entry _userNameEntry;
  internal Entry _passwordEntry;
  private readonly IDialogs _dialogs;
  private readonly IPermissionsManager _permissionsManager;
  private readonly ISettingsManager _settingsManager;
  private readonly IEnvironmentFuncs _environmentFuncs;
  private readonly Serilog.ILogger _logger;
  /// <summary>
  /// Set while CheckPrivacyPermissionsAndUrl is showing dialogs, so a second appearance during that
  /// flow does not open the same dialogs again.
  /// </summary>
  internal bool _dialogsFlowOnProgress;

  internal ICommand SignInCommand { get; set; }

  internal ICommand AppearingCommand { get; set; }

  /// <summary>
  /// Resolves each of the twelve dependencies from the current resolver and passes them to the
  /// internal constructor.
  /// </summary>
  public SignInPage()
    : this(DependencyResolverProvider.Current.Resolve<Serilog.ILogger>(),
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

  internal SignInPage(
    Serilog.ILogger logger,
    IDialogs dialogs,
    IPermissionsManager permissionsManager,
    ISettingsManager settingsManager,
    ICommandFactory commandFactory,
    ISignInFunction signInFunction,
    ISyncHistoryRepository syncHistoryRepository,
    IDeviceInformation deviceInformation,
    IUiUtilities uiUtilities,
    IUsersRepository usersRepository,
    ICurrentUser currentUser,
    IEnvironmentFuncs environmentFuncs)
  {
    TordeRia.Ensure.ArgumentNotNull(logger, nameof (logger));
    TordeRia.Ensure.ArgumentNotNull(dialogs, nameof (dialogs));
    TordeRia.Ensure.ArgumentNotNull(permissionsManager, nameof (permissionsManager));
    TordeRia.Ensure.ArgumentNotNull(commandFactory, nameof (commandFactory));
    TordeRia.Ensure.ArgumentNotNull(signInFunction, nameof (signInFunction));
    TordeRia.Ensure.ArgumentNotNull(syncHistoryRepository, nameof (syncHistoryRepository));
    TordeRia.Ensure.ArgumentNotNull(deviceInformation, nameof (deviceInformation));
    TordeRia.Ensure.ArgumentNotNull(uiUtilities, nameof (uiUtilities));
    TordeRia.Ensure.ArgumentNotNull(usersRepository, nameof (usersRepository));
    TordeRia.Ensure.ArgumentNotNull(currentUser, nameof (currentUser));
    TordeRia.Ensure.ArgumentNotNull(settingsManager, nameof (settingsManager));
    TordeRia.Ensure.ArgumentNotNull(environmentFuncs, nameof (environmentFuncs));
    // Must run before the entry fields are copied below, because the generated control fields are
    // only set by it.
    InitializeComponent();
    this._logger = logger.ForContext(this.GetType());
    this._dialogs = dialogs;
    this._permissionsManager = permissionsManager;
    this._settingsManager = settingsManager;
    this._environmentFuncs = environmentFuncs;
    this._viewModel = new SignInViewModel(this._logger, this._dialogs, this._settingsManager, signInFunction, syncHistoryRepository, deviceInformation, uiUtilities, currentUser);
    this.BindingContext = this._viewModel;
    this._domainEntry = this.domainEntry;
    this._userNameEntry = this.userNameEntry;
    this._passwordEntry = this.passwordEntry;
    // Runs signInFunction.ExecuteAsync with the SignInParameter and then passes the
    // AuthenticationResult to OnSignInCommandProcessed, using this page's dispatcher.
    this.SignInCommand = commandFactory.CreateAsync<SignInParameter, AuthenticationResult>(this._viewModel, "SignInCommand", new Func<SignInParameter, Task<AuthenticationResult>>(signInFunction.ExecuteAsync), new Func<AuthenticationResult, Task>(this.OnSignInCommandProcessed), true, this.Dispatcher);
    // Runs on each appearance, and its order matters. The last-user prefill comes first. The
    // device sign-in user name then overwrites it. The reboot check runs last and may supply a
    // password.
    this.AppearingCommand = commandFactory.CreateAsync<object, bool>(this._viewModel, "AppearingCommand", async e =>
    {
      this._logger.Debug($"Running AppearingCommand params: {e}");
      uiUtilities.UpdateSignOutButtonStatus();
      // The last signed-in user is only looked up when no user is currently signed in. The lookup
      // runs on a worker thread, and ConfigureAwait(true) returns to the UI context before the
      // view model changes further.
      if (currentUser.UserName == null)
        await Task.Run(() =>
        {
          User lastSignedInUser = usersRepository.LastSignedInUser;
          // With no stored user, the domain and user name keep their current values.
          if (lastSignedInUser == null)
            return;
          this._viewModel.DomainName = lastSignedInUser.DomainName;
          this._viewModel.UserName = lastSignedInUser.UserName;
        }).ConfigureAwait(true);
      if (this._settingsManager.GetBool(SettingKey.IsDeviceSignIn))
      {
        this._viewModel.DeviceSignIn = true;
        this._viewModel.UserName = this._settingsManager.GetSetting(SettingKey.AppUserName);
      }
      this._viewModel.CheckRebootAutoSignIn();
      // A password that is already present after the reboot check starts sign-in without a button
      // press. The sign-in is queued on the dispatcher with the existing SignInParam.
      if (!string.IsNullOrEmpty(this._viewModel.Password))
        this.Dispatcher.Dispatch(() => this.SignInCommand.Execute(this._viewModel.SignInParam));
      return true;
    }, param => { }, false, null);
  }

  /// <summary>
  /// The view model processes every result, including null, before the page decides on a follow-up.
  /// </summary>
  internal async Task OnSignInCommandProcessed(AuthenticationResult result)
  {
    await this._viewModel.OnSignInCommandProcessed(result).ConfigureAwait(true);
    if (result == null)
      return;
    switch (result.Status)
    {
      // A local failure or expiry asks the user whether to retry on the server. LocalUserNotFound
      // goes to the server without asking. Any other status has no follow-up here.
      case AuthenticationStatus.LocalSignInFailed:
      case AuthenticationStatus.LocalSignInExpired:
        await this.ShowRetryOnServer().ConfigureAwait(true);
        break;
      case AuthenticationStatus.LocalUserNotFound:
        this.TryAutoSignInOnServer();
        break;
    }
  }

  /// <summary>
  /// Calls only the base ContentPage handler, skipping this page's dialog flow and appearing
  /// command.
  /// </summary>
  internal void CallOnAppearing() => base.OnAppearing();

  /// <summary>
  /// The permission and URL dialogs finish before the device sign-in state is refreshed and the
  /// appearing command runs.
  /// </summary>
  protected override async void OnAppearing()
  {
    await this.CheckPrivacyPermissionsAndUrl().ConfigureAwait(true);
    this._viewModel?.RefreshDeviceSignIn();
    this.AppearingCommand.Execute(null);
  }

  internal async Task CheckPrivacyPermissionsAndUrl()
  {
    this._logger.Debug("Checking Privacy Policy Permissions And Url");
    // Queried before the in-progress check, so a re-entrant call still makes this request.
    bool allPermissionsGranted = await this._permissionsManager.HasAllPermissionsGranted().ConfigureAwait(true);
    // A re-entrant call returns here without calling base.OnAppearing. The caller in OnAppearing
    // still goes on to run the appearing command.
    if (this._dialogsFlowOnProgress)
      return;
    this._dialogsFlowOnProgress = true;
    // In the China distribution, the privacy policy is shown on every appearance until it is
    // accepted.
    if (App.App.Distribution == AppDistribution.China && !this._settingsManager.GetBool(SettingKey.PrivacyPolicyAccepted))
    {
      await this._dialogs.ShowChinaPrivacyPolicy().ConfigureAwait(true);
    }
    if (!allPermissionsGranted)
    {
      if (App.App.Distribution == AppDistribution.China)
      {
        await this._dialogs.ShowChinaPermissionsRequired().ConfigureAwait(true);
      }
      else
      {
        await this._dialogs.ShowPermissionsRequired().ConfigureAwait(true);
      }
      await this._permissionsManager.ShowRequestPermissionsDialogs().ConfigureAwait(true);
    }
    // Checked again after the request dialogs. If permissions are still missing, the user is sent
    // to settings and the server URL check is skipped. The server prompt only appears once all
    // permissions are granted.
    allPermissionsGranted = await this._permissionsManager.HasAllPermissionsGranted().ConfigureAwait(true);
    if (!allPermissionsGranted)
    {
      await this._dialogs.ShowPermissionsGoSettings().ConfigureAwait(true);
    }
    else if (this._settingsManager.GetApiUri() == null)
    {
      await this._dialogs.ShowNetworkServerRequired().ConfigureAwait(true);
    }
    // Only reached when the whole flow completes, and the base handler runs after all dialogs.
    this._dialogsFlowOnProgress = false;
    base.OnAppearing();
  }

  internal void EntryFocused(object sender, FocusEventArgs e)
  {
    if (!(sender is Entry entry))
      return;
    // Restores the focused style and removes the " required" suffix that CheckValues adds. For
    // example, "Domain required" becomes "Domain".
    entry.Style = (Style) Application.Current.Resources["EntryFocused"];
    // A null placeholder becomes empty so that Replace has a string to work on.
    entry.Placeholder ??= string.Empty;
    entry.Placeholder = entry.Placeholder.Replace(" " + StringResources.signin_required, "");
  }

  internal void EntryUnfocused(object sender, FocusEventArgs e)
  {
    Entry entry = sender as Entry;
    entry.Style = (Style) Application.Current.Resources["Entry"];
    // Leaving any entry masks the password again, even if the reveal button is still held.
    this._passwordEntry.IsPassword = true;
  }

  internal void ShowPasswordButtonPressed(object sender, EventArgs e)
  {
    ImageButton imageButton = sender as ImageButton;
    // The password is shown only while the button is pressed, and released re-masks it.
    imageButton.Source = ImageSource.FromFile("ic_signin_show_password_on.png");
    this._passwordEntry.IsPassword = false;
  }

  internal void ShowPasswordButtonReleased(object sender, EventArgs e)
  {
    ImageButton imageButton = sender as ImageButton;
    imageButton.Source = ImageSource.FromFile("ic_signin_show_password.png");
    this._passwordEntry.IsPassword = true;
  }

  internal void BackToRegularSignInButtonClick(object sender, EventArgs e)
  {
    this._viewModel.BackToRegularSignIn();
  }

  internal void SignInButtonClick(object sender, EventArgs e)
  {
    // Only the domain and user name are logged, and the password is masked.
    this._logger.Debug($"SignIn Button Clicked with params domain:{this._domainEntry.Text}  user:{this._userNameEntry.Text} password:******");
    this._viewModel.ErrorMessage = string.Empty;
    // SignInParam is rebuilt before validation, so it holds the typed values even when the check
    // fails.
    this._viewModel.SignInParam = new SignInParameter()
    {
      SignInToApp = this._viewModel.SignInToApp,
      DomainName = this._domainEntry.Text,
      UserName = this._userNameEntry.Text,
      Password = this._passwordEntry.Text
    };
    if (!this.CheckValues())
      return;
    this.SignInCommand.Execute(this._viewModel.SignInParam);
  }

  internal async Task ShowRetryOnServer()
  {
    this._logger.Debug("Showing retry on server dialog");
    if (await this._dialogs.ShowRetrySignInOnServer().ConfigureAwait(true))
      this.TryAutoSignInOnServer();
    else
      this._viewModel.ResetToDefaultSignInOptions();
  }

  /// <summary>
  /// Clears SignInToApp and reuses the credentials already in SignInParam. If there are none, it
  /// signs in with an empty parameter.
  /// </summary>
  private void TryAutoSignInOnServer()
  {
    this._logger.Debug("AutoSignInOnServer - Local SignIn failed. Trying to Authenticate on server");
    this._viewModel.SignInToApp = false;
    if (this._viewModel.SignInParam == null)
      this._viewModel.SignInParam = new SignInParameter();
    this._viewModel.SignInParam.SignInToApp = this._viewModel.SignInToApp;
    this.SignInCommand.Execute(this._viewModel.SignInParam);
  }

  /// <summary>
  /// Every entry is checked without stopping early, so all empty fields are marked at once. The
  /// suffix is only appended when it is missing, so repeated clicks do not stack it.
  /// </summary>
  private bool CheckValues()
  {
    this._logger.Debug("Checking entries value");
    bool flag = true;
    if (string.IsNullOrEmpty(this._domainEntry.Text))
    {
      this._domainEntry.Style = (Style) Application.Current.Resources["EntryError"];
      if (!this._domainEntry.Placeholder.Contains(StringResources.signin_required))
        this._domainEntry.Placeholder = $"{this._domainEntry.Placeholder} {StringResources.signin_required}";
      flag = false;
    }
    if (string.IsNullOrEmpty(this._userNameEntry?.Text))
    {
      this._userNameEntry.Style = (Style) Application.Current.Resources["EntryError"];
      // The suffix is appended only when Contains returns false. A null entry compares as null
      // here and is skipped.
      if (this._userNameEntry?.Placeholder.Contains(StringResources.signin_required) == false)
        this._userNameEntry.Placeholder = $"{this._userNameEntry.Placeholder} {StringResources.signin_required}";
      flag = false;
    }
    if (string.IsNullOrEmpty(this._passwordEntry?.Text))
    {
      this._passwordEntry.Style = (Style) Application.Current.Resources["EntryError"];
      Entry passwordEntry = this._passwordEntry;
      int num;
      if (passwordEntry == null)
      {
        num = 0;
      }
      else
      {
        // Yields true or false when a placeholder exists, and null when it does not.
        bool? nullable = passwordEntry.Placeholder?.Contains(StringResources.signin_required);
        bool flag1 = false;
        // num is 1 only when the placeholder exists and lacks the suffix. A null placeholder stays
        // unchanged.
        num = nullable.GetValueOrDefault() == flag1 & nullable.HasValue ? 1 : 0;
      }
      if (num != 0)
        this._passwordEntry.Placeholder = $"{this._passwordEntry.Placeholder} {StringResources.signin_required}";
      flag = false;
    }
    this._logger.Debug($"Entries are valid: {flag}");
    return flag;
  }

  protected override bool OnBackButtonPressed() => this.BackButtonPressed();

  /// <summary>
  /// Always returns true, so the platform never handles the back press itself. While the view model
  /// is busy the press is ignored.
  /// </summary>
  internal bool BackButtonPressed()
  {
    if (!this._viewModel.IsBusy)
    {
      // When device sign-in is enabled but the user has switched to regular sign-in, the press
      // restores device sign-in with the stored user name and domain. In every other case it quits
      // the app.
      if (this._settingsManager.GetBool(SettingKey.IsDeviceSignIn) && !this._viewModel.DeviceSignIn)
      {
        this._viewModel.DeviceSignIn = true;
        this._userNameEntry.Text = this._settingsManager.GetSetting(SettingKey.AppUserName);
        this._domainEntry.Text = this._settingsManager.GetSetting(SettingKey.DeviceSignInDomain);
      }
      else
        this._environmentFuncs.QuitApplication();
    }
    return true;
  }
}
