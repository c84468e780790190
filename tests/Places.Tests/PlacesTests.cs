using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.Views.Address;
using Nfield.Capi.Client.Maui.Views.Appointments;
using Nfield.Capi.Client.Maui.Views.Root;
using Nfield.Capi.Client.Maui.Views.SamplingPoint;
using Xunit;

namespace Places.Tests;

public class PlacesTests
{
    private static PlacesApp App => PlacesApp.Current;

    [Fact]
    public void SamplingPointsOfTheSurveyAreListedWithTheirInstructionImage()
    {
        // The page lists the points of the current user's survey, so this is set before opening
        // it.
        App.CurrentUser.SurveyId = PlacesApp.SurveyId;
        var page = App.Open<SamplingPointListPage>(NavigationItemId.SamplingPoints);

        // Loading starts in the appearing command and finishes in the background, hence the wait.
        App.Run(() => page.AppearingCommand.Execute(null));

        App.WaitUntil(() => page._viewModel.SamplingPointList.Count == 2);
        // Sorted, because the list's own order is not asserted.
        Assert.Equal(new[] { "Market Street", "Mill Lane" }, App.Run(() => page._viewModel.SamplingPointList.Select(i => i.ListItemData.Title).OrderBy(t => t).ToArray()));
        var point = page._viewModel.SamplingPoints.Single(p => p.SamplingPointId == "SP01");
        Assert.True(File.Exists(point.ImagePath), point.ImagePath);
        Assert.Contains(App.Run(() => page._viewModel.SamplingPointList.Single(i => i.ListItemData.Id == "SP01").ListItemData.ContextMenuItems), m => m.Id == ContextMenuId.ShowInstructionsImage);

        // An address survey's point opens its address list.
        App.Run(() => page.MainActionButtonCommand.Execute(page._viewModel.SamplingPointList.Single(i => i.ListItemData.Id == "SP01").ListItemData.Id));
        App.WaitUntil(() => CurrentPage() is AddressListPage);
        Assert.Equal("SP01", App.CurrentUser.SamplingPointId);
    }

    [Fact]
    public void AddressesOfASamplingPointAreListedAndANewOneTakesTheCopiedAddress()
    {
        var page = OpenAddresses("SP02");
        var settings = App.Resolver.Resolve<ISettingsManager>();
        // With copying on, adding an address stores the first address's details as the value to
        // copy.
        settings.SetBool(SettingKey.CopyAddress, true);
        var first = page.ViewModel._addressList.First().Details;

        App.Run(() => page.AddAddressButtonClicked(null, EventArgs.Empty));
        App.WaitUntil(() => settings.GetSetting(SettingKey.CopyAddressValue) == first);
        var details = App.Open<AddressDetailsPage>(NavigationItemId.AddressDetails);
        App.Run(() => details.AppearingCommand.Execute(null));
        App.WaitUntil(() => details.ViewModel.AddressDetails == first);
        // The suffix makes the saved address differ from the copied one, so it can be found among
        // the addresses.
        App.Run(() => details.ViewModel.AddressDetails = first + "a");
        App.Run(() => details.SaveButtonCommand.Execute(null));

        App.WaitUntil(() => App.Resolver.Resolve<IAddressesRepository>().GetAddresses(PlacesApp.SurveyId, "SP02").Any(a => a.Details == first + "a"));
        settings.SetBool(SettingKey.CopyAddress, false);
    }

    [Fact]
    public void TheResponseCodePageOffersTheSelectableCodesAndStoresTheChosenOne()
    {
        var page = OpenResponseCodes("SP01", "A0101");

        var offered = page._viewModel.ResponseCodeOptions.Select(o => (int)o.Id).ToList();
        Assert.Equal(new[] { 201, 202, 203 }, offered);
        App.Run(() => page._viewModel.ResponseCodeOptions.Single(o => (int)o.Id == 201).Selected = true);
        App.Run(() => page.SaveButtonCommand.Execute(null));

        var list = OpenAddresses("SP01");
        var row = App.Run(() => list.ViewModel.AllAddressObservableList.Single(i => i.ListItemData.Id == "A0101").ListItemData);
        Assert.Equal("Refusal", row.Description);
        // After code 201 is saved, the row shows Refusal and its start button is disabled.
        Assert.False(row.MainActionButtonEnabled);
    }

    [Fact]
    public void AnAppointmentIsMadeSeenInTheScheduleAndTheInterviewStartsFromIt()
    {
        var codes = OpenResponseCodes("SP01", "A0103");
        App.Run(() => codes._viewModel.ResponseCodeOptions.Single(o => (int)o.Id == 203).Selected = true);
        App.Run(() => codes.SaveButtonCommand.Execute(null));
        // Choosing 203 leads to the appointment page.
        App.WaitUntil(() => CurrentPage() is CreateAppointmentPage);

        var calendar = (CreateAppointmentPage)App.Run(CurrentPage);
        // Tomorrow from 10:00 to 11:00, so the appointment lies in the future.
        var start = DateTime.Today.AddDays(1).AddHours(10);
        App.Run(() => calendar.SaveCommand.Execute(new AppointmentItem
        {
            SurveyId = PlacesApp.SurveyId, SamplingPointId = "SP01", AddressId = "A0103", AppointmentDate = start, AppointmentEndDate = start.AddHours(1)
        }));
        App.WaitUntil(() => App.Resolver.Resolve<IGetAppointmentsFunction>().Execute().Any(a => a.AddressId == "A0103"));

        // The schedule page is resolved by its type, not taken from the navigation list.
        var schedule = App.Run(() => (RootScheduleListPage)App.Resolver.Resolve<Page>(typeof(RootScheduleListPage)));
        App.Run(() => schedule.AppearingCommand.Execute(null));
        App.WaitUntil(() => schedule.ViewModel.AllAddressObservableList.Any(i => i.ListItemData.Id == "A0103"));
        // Cleared, so the wait below sees only the address set by this start.
        App.CurrentUser.NavigationUrl = null;
        App.Run(() => schedule.StartResumeQuotaButtonCommand.Execute("A0103"));
        // Starting an interview gets a longer wait of 60 seconds.
        App.WaitUntil(() => App.CurrentUser.NavigationUrl != null, 60);
        Assert.Equal("A0103", App.CurrentUser.NavigationUrl.Params["AddressId"]);
    }

    [Fact]
    public void TheQuotaPageShowsTheSamplingPointQuotaWithTheServersJoinTargetCounts()
    {
        var points = Path.Combine(App.ServerData, "Surveys", PlacesApp.SurveyId, "samplingpoints.json");
        // Raises the server's successfulCount from 0 to 2 for the entry with target 10. The page
        // fetches join target counts, so it should show 2.
        File.WriteAllText(points, File.ReadAllText(points).Replace("\"target\": 10, \"successfulCount\": 0", "\"target\": 10, \"successfulCount\": 2"));
        App.CurrentUser.SurveyId = PlacesApp.SurveyId;
        App.CurrentUser.SamplingPointId = "SP02";
        // With no address chosen, the quota shown is the sampling point's.
        App.CurrentUser.AddressId = null;
        var page = App.Open<Nfield.Capi.Client.Maui.Views.Quota.QuotaListViewPage>(NavigationItemId.Quota);

        App.Run(() => page.AppearingCommand.Execute(null));

        App.WaitUntil(() => page.ViewModel.TotalTargetNodeItem != null);
        Assert.Equal(Nfield.Capi.Client.Core.Business.UpdateJoinTargetsCountsResult.Success, page.ViewModel.UpdateJoinTargetsCountsResult);
        Assert.Equal("2", page.ViewModel.TotalTargetNodeItem.SuccessfulCount);
        Assert.Equal(new[] { "Gender" }, page.ViewModel.TreeNodeData.Select(n => n.Title));
    }

    [Fact]
    public void TheLocationIsValidatedForAnInterviewOfASurveyThatAsksForIt()
    {
        var list = OpenAddresses("SP02");
        App.CurrentUser.NavigationUrl = null;
        // Starting an interview is what puts the survey's location check in place.
        App.Run(() => list.StartResumeQuotaButtonCommand.Execute(list.ViewModel.AllAddressObservableList.First().ListItemData.Id));
        App.WaitUntil(() => App.CurrentUser.NavigationUrl != null, 60);
        var page = App.Open<Nfield.Capi.Client.Maui.Views.Location.LocationValidationViewPage>(NavigationItemId.Location);

        App.Run(() => page.AppearingCommand.Execute(page));

        App.WaitUntil(() => page._viewModel.LocationStatusData.IsAccuracyAchieved);
        // 50 comes from the LocationAccuracy setting added in PlacesApp, and 12 from the accuracy
        // the device reports.
        Assert.Equal(50, page._viewModel.LocationStatusData.InterviewLocationContext.RequiredAccuracy);
        Assert.Equal(12, page._viewModel.LocationStatusData.InterviewLocationContext.CurrentAccuracy);
    }

    /// <summary>The page on top of the app's navigation: the last modal page, else the last pushed one.</summary>
    private static Page CurrentPage()
    {
        // Expects the main page to be a FlyoutPage whose detail is a NavigationPage.
        var navigation = ((NavigationPage)((FlyoutPage)Application.Current!.MainPage!).Detail).Navigation;
        var top = navigation.ModalStack.Count > 0 ? navigation.ModalStack[^1] : navigation.NavigationStack[^1];
        // Modal pages may be wrapped in a NavigationPage, so the page inside is returned.
        return top is NavigationPage wrapper ? wrapper.CurrentPage : top;
    }

    /// <summary>Opens the response-code page from the address list's menu, as a tap on it does.</summary>
    private static AddressResponseCodePage OpenResponseCodes(string samplingPointId, string addressId)
    {
        var list = OpenAddresses(samplingPointId);
        App.Run(() =>
        {
            var menu = list.ViewModel.AllAddressObservableList.Single(i => i.ListItemData.Id == addressId).ListItemData.ContextMenuItems.Single(m => m.Id == ContextMenuId.SetSamplingPointResponseCode);
            // The menu action gets the item's ParentId, as a tap passes it.
            menu.Action.Execute(menu.ParentId);
        });
        App.WaitUntil(() => CurrentPage() is AddressResponseCodePage);
        var page = (AddressResponseCodePage)App.Run(CurrentPage);
        App.Run(() => page.AppearingCommand.Execute(null));
        App.WaitUntil(() => page._viewModel.ResponseCodeOptions != null);
        return page;
    }

    private static AddressListPage OpenAddresses(string samplingPointId)
    {
        App.CurrentUser.SurveyId = PlacesApp.SurveyId;
        App.CurrentUser.SamplingPointId = samplingPointId;
        var page = App.Open<AddressListPage>(NavigationItemId.Addresses);
        App.Run(() => page.AppearingCommand.Execute(null));
        // A non-null address list marks the end of loading.
        App.WaitUntil(() => page.ViewModel._addressList != null);
        return page;
    }
}
