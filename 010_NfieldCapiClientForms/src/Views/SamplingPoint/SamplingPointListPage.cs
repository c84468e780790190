/*
 * Shows a list of sampling points and sends the interviewer onward once one is chosen. The
 * constructor checks its dependencies and builds a view model as the binding context. It then
 * wraps three actions as commands tied to that view model: loading the points, the main button for
 * an item, and showing an item's instruction image. Each time the page appears the view model is
 * rebuilt and loading starts after a short delay. The load result comes back through
 * OnGetSamplingPointsAction, and disappearing clears the view model so a late result is dropped.
 */
using TordeRia;
using TordeRia.Nfield;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Forms.Helpers;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Core.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.SamplingPoint
{
 [XamlCompilation(XamlCompilationOptions.Compile)]
 public partial class SamplingPointListPage
 {
  internal ViewModels.SamplingPoints.SamplingPointListViewModel _viewModel;
  private readonly Serilog.ILogger _logger;
  private readonly IUiUtilities _uiUtilities;
  private readonly Core.ClientData.ICurrentUser _currentUser;
  private readonly Core.Business.IPrepareInterviewingFunction _prepareInterviewingFunction;
  private readonly Core.Business.IGetSurveyFunction _getSurveyFunction;

  public SamplingPointListPage(
   Serilog.ILogger logger,
   Core.Business.IGetSamplingPointsFunction getSamplingPointsFunction,
   ICommandFactory commandFactory,
   IMainNavigationPage mainNavigationPage,
   Core.Business.IDisplayImageFunction displayImageFunction,
   IUiUtilities uiUtilities,
   Core.ClientData.ICurrentUser currentUser,
   Core.Business.IPrepareInterviewingFunction prepareInterviewingFunction,
   Core.Business.IGetSurveyFunction getSurveyFunction)
  {
   Ensure.ArgumentNotNull(logger, "logger");
   Ensure.ArgumentNotNull(getSamplingPointsFunction, "getSamplingPointsFunction");
   Ensure.ArgumentNotNull(commandFactory, "commandFactory");
   Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");
   Ensure.ArgumentNotNull(displayImageFunction, "displayImageFunction");
   Ensure.ArgumentNotNull(uiUtilities, "uiUtilities");
   Ensure.ArgumentNotNull(currentUser, "currentUser");
   Ensure.ArgumentNotNull(prepareInterviewingFunction, "prepareInterviewingFunction");
   Ensure.ArgumentNotNull(getSurveyFunction, "getSurveyFunction");

   InitializeComponent();
   _logger = logger.ForContext(GetType());
   _uiUtilities = uiUtilities;
   _currentUser = currentUser;
   _prepareInterviewingFunction = prepareInterviewingFunction;
   _getSurveyFunction = getSurveyFunction;
   SetUpBindingContext();
   // Runs the sampling point query and passes its result to OnGetSamplingPointsAction.
   AppearingCommand = commandFactory.Create<IEnumerable<Core.Business.Models.SamplingPointItem>>(_viewModel, "AppearingCommand", getSamplingPointsFunction.Execute, OnGetSamplingPointsAction, true, true);
   MainActionButtonCommand = commandFactory.Create(_viewModel, "MainActionButtonCommand",
    async (id) =>
    {
     // The command parameter is the sampling point identifier, matched against the view model's
     // current list.
     var stringId = id as string;

     _logger.Debug("Running MainActionButtonCommand params: " + stringId);

     // Expanded rows are collapsed before the page is left.
     _uiUtilities.CollapseAll(_viewModel.SamplingPointList, null, false);

     var samplingPointItem = _viewModel.SamplingPoints.Find(i => i.SamplingPointId == stringId);

     _currentUser.SamplingPointId = samplingPointItem.SamplingPointId;
     // Clearing the address keeps an address from an earlier selection from carrying over to this
     // sampling point.
     _currentUser.AddressId = null;

     // In-home survey types, InHome and GpsInHome, always go to the address page first and skip
     // the quota logic below.
     if (samplingPointItem.SurveyType == SurveyType.InHome || samplingPointItem.SurveyType == SurveyType.GpsInHome)
     {
      await mainNavigationPage.PushAsync(NavigationItemId.Addresses, false).ConfigureAwait(false);
      return;
     }
     // When the quota page is hidden for this survey, interviewing is prepared directly with empty
     // quota levels. A work package is assumed for every quota type except NoLimit. If preparation
     // returns false the user stays on this page.
     if (_viewModel.GetHideQuotaPage(samplingPointItem.SurveyId))
     {
      var startInterviewContext = new Core.CommandParameters.StartInterviewCommandParameter
      {
       HasWorkPackage = samplingPointItem.QuotaType != SampleQuotaType.NoLimit,
       IsTest = false,
       IsInterviewingResuming = false,
       SurveyId = samplingPointItem.SurveyId,
       QuotaLevels = string.Empty,
       SamplingPointId = _currentUser.SamplingPointId
      };

      if (await _prepareInterviewingFunction.ExecuteAsync(startInterviewContext, _currentUser.InterviewerId).ConfigureAwait(false))
      {
       await StartInterviewing(samplingPointItem.SurveyId);
      }

      return;
     }
     // For all other cases the interviewer picks quotas on the quota page.
     await mainNavigationPage.PushAsync(NavigationItemId.Quota, false).ConfigureAwait(false);
    }

   );
   DisplayInstructionsButtonCommand = commandFactory.Create(_viewModel, "DisplayInstructionsButtonCommand",
    (id) =>
    {
     var stringId = id as string;

     _logger.Debug("Running DisplayInstructionsButtonCommand params: " + stringId);
     var samplingPointItem = _viewModel.SamplingPoints.Find(i => i.SamplingPointId == stringId);
     displayImageFunction.Execute(samplingPointItem.ImagePath);
    }

   );

   // SurveyId is set before the navigation URL is built, so the user object passed to the URL
   // helper already carries the chosen survey.
   async Task StartInterviewing(string surveyId)
   {
    _currentUser.SurveyId = surveyId;
    _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(Core.CommandParameters.StartInterviewType.NormalInterview, _currentUser);

    await mainNavigationPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
   }
  }

  public ICommand AppearingCommand { get; }

  public ICommand MainActionButtonCommand { get; }
  public ICommand DisplayInstructionsButtonCommand { get; }

  protected override void OnAppearing()
  {
   // The view model must be rebuilt here because OnDisappearing sets it to null.
   SetUpBindingContext();

   // The load runs on a pool thread after a 200 ms delay, so OnAppearing returns without waiting
   // for it.
   Task.Run(async () =>
   {
    await Task.Delay(200).ConfigureAwait(true);
    AppearingCommand.Execute(null);
   });
  }

  protected override void OnDisappearing()
  {
   // With the field null, a load that finishes after the page is gone is ignored by
   // OnGetSamplingPointsAction.
   _viewModel = null;
  }

  internal void SetUpBindingContext()
  {
   // The view model is given the page's content and list view, so it is tied to this page
   // instance.
   BindingContext = _viewModel = new ViewModels.SamplingPoints.SamplingPointListViewModel(_logger, BaseContent, _uiUtilities, ListViewSamplingPoint, _getSurveyFunction);
  }

  #region OnActions

  public void OnGetSamplingPointsAction(IEnumerable<Core.Business.Models.SamplingPointItem> result)
  {
   _logger.Debug($"Running {nameof(OnGetSamplingPointsAction)} params: {result}");
   // A local copy keeps the null check and the call on the same instance if OnDisappearing clears
   // the field in between.
   var viewModel = _viewModel;
   if (viewModel == null)
   {
    return;
   }
   // The item commands are handed over with the result.
   viewModel.ProcessGetSamplingPointListResult(result, MainActionButtonCommand, DisplayInstructionsButtonCommand);
  }
  #endregion OnActions
 }
}
