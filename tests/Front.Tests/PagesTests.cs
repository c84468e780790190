using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views;
using Xunit;

namespace Front.Tests;

public class PagesTests
{
    /// <summary>
    /// Each page the app navigates to opens from its XAML with its view model, through the
    /// resolver and the page list the app uses; a missing style, string or binding fails here.
    /// </summary>
    [Theory]
    [MemberData(nameof(PageIds))]
    public void EveryPageOpens(NavigationItemId id)
    {
        var app = AppFixture.Current;

        var page = app.Run(() => app.Resolver.Resolve<INavigationPagesList>().GetPage(id));

        Assert.NotNull(page);
        Assert.Equal(id, app.Run(() => app.Resolver.Resolve<INavigationPagesList>().GetKey(page)));
        Assert.NotNull(page.CurrentPage.BindingContext);
    }

    public static IEnumerable<object[]> PageIds() =>
        Enum.GetValues<NavigationItemId>().Where(id => id != NavigationItemId.None).Select(id => new object[] { id });

    /// <summary>
    /// The app starts on the flyout: the menu beside the sign-in page.
    /// </summary>
    [Fact]
    public void AppStartsOnSignInWithTheMenu()
    {
        var app = AppFixture.Current;

        var main = Assert.IsType<MainNavigationPage>(app.Run(() => app.App.MainPage));

        Assert.IsType<MainMenuPage>(main.Flyout);
        Assert.IsType<SignInPage>(((NavigationPage)main.Detail).CurrentPage);
    }
}
