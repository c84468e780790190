using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views.SamplingPoint;
using Xunit;

namespace Places.Tests;

public class PlacesTests
{
    private static PlacesApp App => PlacesApp.Current;

    [Fact]
    public void SamplingPointsOfTheSurveyAreListed()
    {
        App.CurrentUser.SurveyId = PlacesApp.SurveyId;
        var page = App.Open<SamplingPointListPage>(NavigationItemId.SamplingPoints);

        App.Run(() => page.AppearingCommand.Execute(null));

        App.WaitUntil(() => page._viewModel.SamplingPointList.Count == 2);
        Assert.Equal(new[] { "Market Street", "Mill Lane" }, App.Run(() => page._viewModel.SamplingPointList.Select(i => i.ListItemData.Title).OrderBy(t => t).ToArray()));
    }
}
