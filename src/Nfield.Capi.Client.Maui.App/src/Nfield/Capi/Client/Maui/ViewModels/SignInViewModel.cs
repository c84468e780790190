using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Communication;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.UI;
using TordeRia;
using ILogger = Serilog.ILogger;

namespace Nfield.Capi.Client.Maui.ViewModels;

/// <summary>
/// Backs the sign-in page: the entered credentials, the error text, and the way the next attempt
/// signs in (on the device first, on the server when the device cannot tell).
/// </summary>
public class SignInViewModel : BaseViewModel
{
    private readonly ILogger _logger;
    private readonly IDialogs _dialogs;
    private readonly ISettingsManager _settingsManager;
    private readonly ISyncHistoryRepository _syncHistoryRepository;
    private readonly IDeviceInformation _deviceInformation;
    private readonly IUiUtilities _uiUtilities;
    private readonly ICurrentUser _currentUser;

    private string _domainName;
    private string _userName;
    private string _password;
    private string _errorMessage = string.Empty;
    private bool _deviceSignIn;

    public SignInViewModel(
        ILogger logger,
        IDialogs dialogs,
        ISettingsManager settingsManager,
        ISignInFunction signInFunction,
        ISyncHistoryRepository syncHistoryRepository,
        IDeviceInformation deviceInformation,
        IUiUtilities uiUtilities,
        ICurrentUser currentUser)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
        Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
        Ensure.ArgumentNotNull(signInFunction, nameof(signInFunction));
        Ensure.ArgumentNotNull(syncHistoryRepository, nameof(syncHistoryRepository));
        Ensure.ArgumentNotNull(deviceInformation, nameof(deviceInformation));
        Ensure.ArgumentNotNull(uiUtilities, nameof(uiUtilities));
        Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

        _logger = logger.ForContext(GetType());
        _dialogs = dialogs;
        _settingsManager = settingsManager;
        _syncHistoryRepository = syncHistoryRepository;
        _deviceInformation = deviceInformation;
        _uiUtilities = uiUtilities;
        _currentUser = currentUser;

        Title = StringResources.title_signin;
        LoadingText = StringResources.title_signin;
        ResetToDefaultSignInOptions();
    }

    public string SignInTitle => StringResources.title_signin;

    public string AppName => StringResources.title_signin_to;

    /// <summary>
    /// True signs in against the credentials stored on the device; false asks the server.
    /// </summary>
    public bool SignInToApp { get; set; }

    /// <summary>
    /// What the last attempt was made with, kept so a retry on the server can reuse it.
    /// </summary>
    public SignInParameter SignInParam { get; set; }

    public string DomainName
    {
        get => _domainName;
        set => SetProperty(ref _domainName, value);
    }

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }

    /// <summary>
    /// Device sign-in hides the domain and user name: the page fills them from the settings.
    /// </summary>
    public bool DeviceSignIn
    {
        get => _deviceSignIn;
        set => SetProperty(ref _deviceSignIn, value);
    }

    /// <summary>
    /// Every attempt starts on the device; the page moves to the server when the device says so.
    /// </summary>
    public void ResetToDefaultSignInOptions()
    {
        SignInToApp = true;
        SignInParam = null;
    }

    public void BackToRegularSignIn()
    {
        DeviceSignIn = false;
        ErrorMessage = string.Empty;
    }

    /// <summary>
    /// Re-reads the device sign-in state when the page shows again, since the settings page may
    /// have turned it off.
    /// </summary>
    public void RefreshDeviceSignIn()
    {
        if (DeviceSignIn && !_settingsManager.GetBool(SettingKey.IsDeviceSignIn))
        {
            DeviceSignIn = false;
        }
    }

    /// <summary>
    /// After the app quit itself to restart, the password it kept for the purpose signs the same
    /// user in again; it is used once and then removed.
    /// </summary>
    public void CheckRebootAutoSignIn()
    {
        var storedPassword = _settingsManager.GetSetting(SettingKey.Password);
        if (string.IsNullOrEmpty(storedPassword))
        {
            return;
        }

        _logger.Debug("Signing in again after a restart");
        _settingsManager.SetSetting(SettingKey.Password, string.Empty);
        Password = storedPassword;
        SignInParam = new SignInParameter
        {
            SignInToApp = SignInToApp,
            DomainName = DomainName,
            UserName = UserName,
            Password = storedPassword
        };
    }

    public async Task OnSignInCommandProcessed(AuthenticationResult result)
    {
        if (result == null)
        {
            ErrorMessage = StringResources.signin_errors_user_not_allowed;
            return;
        }

        _logger.Debug($"Sign-in processed with status {result.Status}");
        switch (result.Status)
        {
            case AuthenticationStatus.Success:
            case AuthenticationStatus.SuccessEquivalentUser:
                ErrorMessage = string.Empty;
                Password = string.Empty;
                _settingsManager.SetSetting(SettingKey.LastDomainName, SignInParam?.DomainName ?? DomainName);
                _settingsManager.SetSetting(SettingKey.LastUserName, SignInParam?.UserName ?? UserName);
                ResetToDefaultSignInOptions();
                _uiUtilities.UpdateSignOutButtonStatus();
                // A user who never synced on this device has nothing to work on yet, so the first
                // page is the synchronisation, told it is the first sign-in so it opens the survey
                // list when done.
                if (_syncHistoryRepository.GetLastSuccessfulFullSync(_currentUser.InterviewerId) != null)
                    await RootPage.NavigateTo(NavigationItemId.Root).ConfigureAwait(true);
                else
                    await RootPage.NavigateTo(NavigationItemId.Syncing, new TabbedPageParameter { IsInitialLogon = true }).ConfigureAwait(true);
                break;
            case AuthenticationStatus.ErrorServerWrongCredentials:
            case AuthenticationStatus.LocalSignInFailed:
                ErrorMessage = StringResources.signin_error_wrong_credentials;
                break;
            case AuthenticationStatus.ErrorServerDomainInactive:
                ErrorMessage = StringResources.signin_error_domain_inactive;
                break;
            case AuthenticationStatus.ErrorServerClientVersionTooLow:
                ErrorMessage = string.Format(StringResources.signin_error_version, _deviceInformation.AppVersionName);
                break;
            case AuthenticationStatus.ErrorServer:
                ErrorMessage = StringResources.signin_error_host;
                break;
            // The page follows these with a sign-in on the server, whose own result tells.
            case AuthenticationStatus.LocalUserNotFound:
            case AuthenticationStatus.LocalSignInExpired:
                ErrorMessage = string.Empty;
                break;
            default:
                ErrorMessage = StringResources.signin_errors_user_not_allowed;
                break;
        }
    }
}
