using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ViewModels.Appointments;
using Nfield.Capi.Client.Maui.ViewModels.Address;
using Nfield.Capi.Client.Maui.Views.Root;
using Nfield.Capi.Client.Maui.Views;
using Nfield.Capi.Client.Maui.Views.Appointments;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Xunit;

namespace Front.Tests;

public class ViewModelRulesTests
{
    /// <summary>
    /// Sign-in with an empty user name is not sent: the field is marked with the app's message.
    /// </summary>
    [Fact]
    public void SignInRefusesAnEmptyUserName()
    {
        var app = AppFixture.Current;

        var (placeholder, busy, param) = app.Run(() =>
        {
            var page = new SignInPage();
            page._domainEntry.Text = "domain";
            page._userNameEntry.Text = string.Empty;
            page._passwordEntry.Text = "secret";
            page.SignInButtonClick(null, EventArgs.Empty);
            return (page._userNameEntry.Placeholder, page._viewModel.IsBusy, page._viewModel.SignInParam);
        });

        Assert.Contains(StringResources.signin_required, placeholder);
        Assert.False(busy);
        Assert.Equal(string.Empty, param.UserName);
    }

    /// <summary>
    /// The response-code page offers only the codes the survey marks selectable.
    /// </summary>
    [Fact]
    public void ResponseCodePageOffersOnlySelectableCodes()
    {
        var app = AppFixture.Current;
        var viewModel = new AddressResponseCodeViewModel(Serilog.Log.Logger, app.Resolver.Resolve<ISetResponseCodeFunction>(), app.Resolver.Resolve<ICurrentUser>());

        viewModel.OnResponseCodes(new[]
        {
            new SurveyResponseCodeModel { ResponseCode = 1, Description = "Refused", IsSelectable = true },
            new SurveyResponseCodeModel { ResponseCode = 2, Description = "Completed", IsSelectable = false },
            new SurveyResponseCodeModel { ResponseCode = 3, Description = "Unknown", IsSelectable = null }
        });

        var option = Assert.Single(viewModel.ResponseCodeOptions);
        Assert.Equal("Refused", option.Value);
    }

    /// <summary>
    /// The menu offers sign-out only while someone is signed in.
    /// </summary>
    [Fact]
    public void MenuOffersSignOutOnlyWhenSignedIn()
    {
        var app = AppFixture.Current;
        var currentUser = app.Resolver.Resolve<ICurrentUser>();

        var (signedIn, signedOut) = app.Run(() =>
        {
            var menu = new MainMenuPage();
            var signOut = menu.MenuItems.Single(m => m.Id.ActionItemId == ActionItemId.SignOut);
            currentUser.UserName = "interviewer";
            menu.UpdateSignOutButtonStatus();
            var shownSignedIn = signOut.IsVisible;
            currentUser.Reset();
            menu.UpdateSignOutButtonStatus();
            return (shownSignedIn, signOut.IsVisible);
        });

        Assert.True(signedIn);
        Assert.False(signedOut);
    }

    /// <summary>
    /// An appointment hour past 23 is not taken: the entry keeps the hour it had.
    /// </summary>
    [Fact]
    public void AppointmentHourPastTheDayKeepsThePreviousHour()
    {
        var app = AppFixture.Current;

        var text = app.Run(() =>
        {
            var entry = new Entry { Text = "9" };
            CreateAppointmentPage.ValidateNumber(entry, new TextChangedEventArgs("9", "24"), 23);
            return entry.Text;
        });

        Assert.Equal("9", text);
    }

    /// <summary>
    /// An appointment saved without an end time still shows on its day in the calendar.
    /// </summary>
    [Fact]
    public void AnAppointmentWithoutEndTimeIsShownOnItsDay()
    {
        var viewModel = new CreateAppointmentViewModel(Serilog.Log.Logger);
        var appointment = new AppointmentViewModel { AddressId = "A1", Details = "Mill Lane 1", AppointmentDate = DateTime.Today.AddHours(10).ToUniversalTime() };

        viewModel.LoadCalendarEvents(new Appointments(new AddressItem(appointment)));

        Assert.Single(viewModel.Events[DateTime.Today]);
    }

    /// <summary>
    /// A command bound with any parameter and no callback runs its work and frees its screen.
    /// </summary>
    [Fact]
    public async Task AnAsyncCommandWithoutCallbackRunsAndFreesTheScreen()
    {
        var screen = new Busiable();
        var ran = new TaskCompletionSource<bool>();
        var command = new CommandFactory(Serilog.Log.Logger).CreateAsync<bool>(screen, "Work", () => Task.FromResult(ran.TrySetResult(true)), null, false, null);

        command.Execute(new object());

        await ran.Task.WaitAsync(TimeSpan.FromSeconds(5));
        for (var until = DateTime.UtcNow.AddSeconds(5); screen.IsBusy && DateTime.UtcNow < until; await Task.Delay(20))
        {
        }
        Assert.False(screen.IsBusy);
    }

    /// <summary>
    /// The survey list shows the message a finished screen hands back as a toast.
    /// </summary>
    [Fact]
    public async Task SurveyListShowsAResultMessageAsAToast()
    {
        var app = AppFixture.Current;
        var viewModel = app.Run(() => ((RootTabbedPage)app.Resolver.Resolve<INavigationPagesList>().GetPage(NavigationItemId.Root).RootPage).RootSurveyListPage.ViewModel);

        await app.Run(() => viewModel.ProcessResultAsync(new ViewResult(ViewResultType.Success, "Survey synchronised")));

        Assert.Equal("Survey synchronised", Dialogs.LastToastText);
    }

    private sealed class Appointments(params AddressItem[] items) : IGetAppointmentsFunction
    {
        public IEnumerable<AddressItem> Execute() => items;
    }

    private sealed class Busiable : IBusiable
    {
        public bool IsBusy { get; set; }
        public bool ShowBusy { get; set; }
    }
}
