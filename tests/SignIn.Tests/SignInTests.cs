using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.DataAccess;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views;
using Nfield.Capi.Client.Maui.Views.Root;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SignIn.Tests;

/// <summary>
/// Sign-in and sign-out on the app's screens against the server stand-in: each test starts signed
/// out on the sign-in page, with the app's server URL pointing at a new stand-in.
/// </summary>
public sealed class SignInTests : IDisposable
{
    private const string Domain = "demo";
    private const string User = "interviewer";
    private const string Password = "interviewer1";

    private readonly AppFixture _app = AppFixture.Current;
    private readonly ServerStandIn _server = new();

    public SignInTests()
    {
        _app.Settings.SetSetting(SettingKey.ApiUrl, _server.Url);
        SignOutFromTheMenu();
    }

    public void Dispose() => _server.Dispose();

    [Fact]
    public void SignsInOnTheServerAndOpensTheFirstSync()
    {
        // The device does not know the user, so the page goes on to the server; no error shows meanwhile.
        var errors = new List<string>();
        var viewModel = ((SignInPage)_app.CurrentPage)._viewModel;
        viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(viewModel.ErrorMessage) && !string.IsNullOrEmpty(viewModel.ErrorMessage))
                errors.Add(viewModel.ErrorMessage);
        };
        _app.SignIn(Domain, User, Password);

        Assert.True(_app.Until(() => _app.CurrentUser.UserName == User && ShownPage() == NavigationItemId.Syncing));
        Assert.Equal(Domain, _app.Settings.GetSetting(SettingKey.LastDomainName));
        Assert.Empty(errors);
        // The page shows without a window here, so its appearing is played as the screen would.
        var syncing = (RootSyncingPage)_app.CurrentPage;
        _app.Run(() => syncing.AppearingCommand.Execute(null));
        Assert.True(_app.Until(() => ShownPage() == NavigationItemId.Root && ((TabbedPage)((NavigationPage)((MainNavigationPage)_app.App.MainPage).Detail).CurrentPage).CurrentPage is RootSurveyListPage));

        // The other tests sign in as a user who never synced.
        using var cnn = _app.Resolver.Resolve<IDatabaseRegistry>().CurrentDomainDatabase.CreateAndOpenConnection();
        using var cmd = cnn.CreateCommand();
        cmd.CommandText = "DELETE FROM SyncHistory";
        cmd.ExecuteNonQuery();
    }

    [Fact]
    public void AWrongPasswordGetsTheAppsMessage()
    {
        var page = _app.SignIn(Domain, User, "wrong");

        Assert.True(_app.Until(() => page._viewModel.ErrorMessage == StringResources.signin_error_wrong_credentials && !page._viewModel.IsBusy));
        Assert.Null(_app.CurrentUser.UserName);
    }

    [Fact]
    public void AnUnreachableServerGetsTheAppsMessage()
    {
        _app.Settings.SetSetting(SettingKey.ApiUrl, $"http://127.0.0.1:{AppFixture.FreePort()}/");

        var page = _app.SignIn(Domain, User, Password);

        Assert.True(_app.Until(() => page._viewModel.ErrorMessage == StringResources.signin_error_host && !page._viewModel.IsBusy));
        Assert.Null(_app.CurrentUser.UserName);
    }

    /// <summary>
    /// The menu's sign-out brings the sign-in page back; the same user then signs in again with
    /// the server gone, on the credentials the first sign-in stored.
    /// </summary>
    [Fact]
    public void SignOutBringsBackTheSignInPageAndTheNextSignInWorksOffline()
    {
        _app.SignIn(Domain, User, Password);
        Assert.True(_app.Until(() => _app.CurrentUser.UserName == User && ShownPage() == NavigationItemId.Syncing));

        SignOutFromTheMenu();
        Assert.IsType<SignInPage>(_app.CurrentPage);
        Assert.Null(_app.CurrentUser.UserName);

        _server.Dispose();
        _app.SignIn(Domain, User, Password);

        Assert.True(_app.Until(() => _app.CurrentUser.UserName == User && ShownPage() == NavigationItemId.Syncing));
    }

    /// <summary>
    /// The sign-out command signs the user out and reports Ok to the caller that waits for it.
    /// </summary>
    [Fact]
    public async Task TheSignOutCommandSignsOutAndReportsOk()
    {
        _app.SignIn(Domain, User, Password);
        Assert.True(_app.Until(() => _app.CurrentUser.UserName == User && ShownPage() == NavigationItemId.Syncing));

        var result = await _app.Resolver.Resolve<ICommandProcessor>().ProcessCommandAsync("SignOut", "{}", null, CancellationToken.None);

        Assert.Equal(CommandStatusCode.Ok, result.Status.StatusCode);
        Assert.Null(_app.CurrentUser.UserName);
    }

    private NavigationItemId ShownPage() =>
        _app.Resolver.Resolve<INavigationPagesList>().GetKey((NavigationPage)((MainNavigationPage)_app.App.MainPage).Detail);

    private void SignOutFromTheMenu()
    {
        var done = _app.Run(() =>
        {
            var menu = (MainMenuPage)((MainNavigationPage)_app.App.MainPage).Flyout;
            return menu.OpenAsync(menu.MenuItems.Single(m => m.Id.ActionItemId == ActionItemId.SignOut));
        });
        Assert.True(_app.Until(() => done.IsCompleted));
        done.GetAwaiter().GetResult();
    }
}
