/*
 * Shows the quota tree for the current user's survey and starts an interview from the levels the
 * interviewer selects. Each time the page appears, AppearingCommand runs GetQuotaAction and hands
 * its result to OnGetQuotaAction. For joint-target quotas, the counts are refreshed first, and the
 * outcome either raises a toast or blocks the interviewer and pops the page. StartCommand collects
 * the selected tree levels, prepares interviewing, and navigates to the web UI. The constructor
 * creates the view model before the commands that read it, and busy state is forwarded to that
 * view model.
 */
using System.Windows.Input;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.Helpers;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ViewModels.Quota;
using Nfield.Capi.Client.Maui.ViewModels.Root;
using Microsoft.Maui.Controls.Xaml;

using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using TordeRia;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Nfield.Capi.Client.Maui.Views.Quota;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class QuotaListViewPage : ContentPage, IBusiable
{
    /// <summary>
    /// Assigned in SetUpCommands and executed by OnAppearing, so it is null until the constructor
    /// finishes.
    /// </summary>
    internal ICommand AppearingCommand { get; set; }

    internal ICommand StartCommand { get; set; }

    internal ICommand UpdateCountsCommand { get; set; }

    internal QuotaListViewModel ViewModel;

    private readonly ILogger _logger;
    private readonly ICommandFactory _commandFactory;
private readonly INotifications _notifications;

private readonly IGetQuotaFuction _getQuotaFuction;
    private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
    private readonly IQuotaNodeHelper _quotaNodeHelper;
    private readonly IUpdateJoinTargetsCountsFunction _updateJoinTargetsCountsFunction;
    private readonly ISettingsManager _settingsManager;
    private readonly ICurrentUser _currentUser;
    /// <summary>
    /// Holds the quota item most recently read by GetQuotaAction.
    /// </summary>
    internal QuotaItem _quotaItem = null;
    private readonly IMainNavigationPage _mainNavigationPage;

    /// <summary>
    /// Each dependency is checked for null before any is stored. The binding context is then
    /// created before the commands, because the command bodies read ViewModel.
    /// </summary>
    public QuotaListViewPage(ILogger logger, IMainNavigationPage mainNavigationPage, ICommandFactory commandFactory, IGetQuotaFuction getQuotaFuction, IQuotaNodeHelper quotaNodeHelper, IUpdateJoinTargetsCountsFunction updateJoinTargetsCountsFunction, ISettingsManager settingsManager, IPrepareInterviewingFunction prepareInterviewingFunction, ICurrentUser currentUser, INotifications notifications)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));
        Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        Ensure.ArgumentNotNull(getQuotaFuction, nameof(getQuotaFuction));
        Ensure.ArgumentNotNull(quotaNodeHelper, nameof(quotaNodeHelper));
        Ensure.ArgumentNotNull(updateJoinTargetsCountsFunction, nameof(updateJoinTargetsCountsFunction));
        Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
        Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
        Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
        Ensure.ArgumentNotNull(notifications, nameof(notifications));

        this._logger = logger.ForContext(GetType());
        _commandFactory = commandFactory;
        _getQuotaFuction = getQuotaFuction;
        _prepareInterviewingFunction = prepareInterviewingFunction;
        _quotaNodeHelper = quotaNodeHelper;
        _updateJoinTargetsCountsFunction = updateJoinTargetsCountsFunction;
        _settingsManager = settingsManager;
        _currentUser = currentUser;
        _mainNavigationPage = mainNavigationPage;
        _notifications = notifications;

        InitializeComponent();
        SetUpBindingContext();
        SetUpCommands();
    }

    /// <summary>
    /// Runs on every appearance, so the quota list and joint-target counts are reloaded each time
    /// the page is shown.
    /// </summary>
    protected override void OnAppearing()
    {
        AppearingCommand.Execute(null);
    }

    internal void SetUpBindingContext()
    {
        // The same instance serves as both the XAML binding source and the field that the commands
        // and busy properties use.
        BindingContext = ViewModel = new QuotaListViewModel(_logger, _quotaNodeHelper, _currentUser);

        ViewModel.HasShadow = true;
    }

    internal void SetUpCommands()
    {
        AppearingCommand = _commandFactory.CreateAsync<QuotaItem>(this, nameof(AppearingCommand), GetQuotaAction,
            OnGetQuotaAction, true, Dispatcher);

        // Registered under the name "TapStartCommand". It does nothing while the view model
        // reports no valid selection.
        StartCommand = _commandFactory.Create(this, "TapStartCommand", async id =>
        {
            if (!ViewModel.IsValidSelection)
                return;

            // Rebuilds QuotaSelectedLevels from the current tree before joining it. For example,
            // selected ids "A" and "B" become the QuotaLevels string "A;B".
            PrepareSelectedLevels(ViewModel.TreeNodeData, ViewModel.QuotaSelectedLevels);
            var parameters = new StartInterviewCommandParameter
            {
                HasWorkPackage = true,
                IsTest = false,
                IsInterviewingResuming = false,
                SurveyId = _currentUser.SurveyId,
                QuotaLevels = String.Join(";", ViewModel.QuotaSelectedLevels),
                SamplingPointId = _currentUser.SamplingPointId,
                AddressId = _currentUser.AddressId
            };
            // Navigation happens only when preparation reports success; on failure the page stays
            // as it is.
            if (await _prepareInterviewingFunction.ExecuteAsync(parameters, _currentUser.InterviewerId).ConfigureAwait(true))
            {
                _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(StartInterviewType.Start, _currentUser);

                // With an address, the quota entry is taken off the root navigation stack. Without
                // one, the selection is marked invalid, so Start must be re-enabled by a new
                // selection.
                if (!String.IsNullOrEmpty(_currentUser.AddressId))
                {
                    this._mainNavigationPage.RootPageNavigationStack.Remove(NavigationItemId.Quota);
                }
                else
                {
                    this.ViewModel.IsValidSelection = false;
                }
                await this._mainNavigationPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
            }
        });
    }

    internal void TapStartCommand(object sender, EventArgs e)
    {
        StartCommand.Execute(sender);
    }

    internal void TapItem(object sender, ItemTappedEventArgs e)
    {
        ViewModel.OnElementClicked(e);
    }

    /// <summary>
    /// Clears the list, then walks each top-level node. Only children of expandable nodes are
    /// collected, never the top-level nodes themselves. The recursive calls pass null as the
    /// selection so that the list is not cleared again part-way through.
    /// </summary>
    internal void PrepareSelectedLevels(IList<TreeNodeItem> treeItems, List<string> currentSelection)
    {
        if (currentSelection != null)
        {
            currentSelection.Clear();
        }

        if (treeItems != null)
        {
            foreach (var treeItem in treeItems)
            {
                PrepareSelectedLevels(treeItem);
            }
        }
    }

    /// <summary>
    /// Adds to ViewModel.QuotaSelectedLevels rather than to a passed-in list. For example, under an
    /// expandable node with children A (selected) and B (not selected), "A" is added and A's
    /// subtree is searched, while B's whole subtree is skipped even if it contains selected nodes.
    /// </summary>
    private void PrepareSelectedLevels(TreeNodeItem treeItem)
    {
        if (treeItem.IsExpandable)
        {
            if (treeItem.Children != null)
            {
                foreach (var child in treeItem.Children)
                {
                    if (child.Selected)
                    {
                        ViewModel.QuotaSelectedLevels.Add(child.Id);
                        PrepareSelectedLevels(child.Children, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For joint targets, the quota is read a second time after the counts update, so the returned
    /// item reflects the refreshed counts. The update outcome is stored on the view model for
    /// OnGetQuotaAction to read.
    /// </summary>
    internal async Task<QuotaItem> GetQuotaAction()
    {
        _quotaItem = _getQuotaFuction.Execute();

        if (_quotaItem.Type == QuotaType.JointTargets)
        {
            this.ViewModel.UpdateJoinTargetsCountsResult = await _updateJoinTargetsCountsFunction.ExecuteAsync(this._currentUser.SurveyId, _currentUser.SamplingPointId).ConfigureAwait(true);
            _quotaItem = _getQuotaFuction.Execute();
        }

        return _quotaItem;
    }

    /// <summary>
    /// Receives the item returned by GetQuotaAction and reads the update outcome stored on the view
    /// model.
    /// </summary>
    internal void OnGetQuotaAction(QuotaItem result)
    {
        _logger.Debug($"Running OnGetQuotaAction params: {result}");

        if (this.ViewModel == null)
        {
            return;
        }

        // The processing task is started but not awaited, so the notifications below may run
        // before it completes.
        this.ViewModel.ProcessGetQuotaListResultAsync(result).ConfigureAwait(true);

        if (result.Type == QuotaType.JointTargets)
        {
            // Any outcome not listed here produces no toast and no navigation.
            switch (this.ViewModel.UpdateJoinTargetsCountsResult)
            {
                case UpdateJoinTargetsCountsResult.Success:
                    this.ShowHigherNotification(StringResources.quota_toast_sync_success);

                    break;
                case UpdateJoinTargetsCountsResult.ApiError:
                    this.ShowHigherNotification(StringResources.quota_toast_sync_failed);

                    break;
                case UpdateJoinTargetsCountsResult.NoInternetConnection:
                    this.ShowHigherNotification(StringResources.quota_toast_sync_no_network);

                    break;
                // Records the block before popping the page with an error result carrying the
                // unassigned message.
                case UpdateJoinTargetsCountsResult.InterviewerUnassigned:
                    this.BlockElement(this._currentUser.InterviewerId);
                    this._mainNavigationPage.PopAsync(new ViewResult(ViewResultType.Error, StringResources.quota_toast_sync_unassigned), false).ConfigureAwait(true);

                    break;
            }
        }
    }

    private void ShowHigherNotification(string notification)
    {
        this._notifications.ShowToast(notification);
    }
    /// <summary>
    /// Stores a pair of interviewer id and target in settings. When a sampling point is set, the
    /// target is the survey id concatenated with the sampling point id; for example, survey "S1"
    /// and point "P2" give "S1P2". Otherwise the survey alone is blocked. The whole list is written
    /// back only when the pair is not already present, so entries are never duplicated.
    /// </summary>
    private void BlockElement(string interviewerId)
    {
        if (!string.IsNullOrEmpty(this._currentUser.SamplingPointId))
        {
            string uniqueId = _currentUser.SurveyId + this._currentUser.SamplingPointId;
            IList<KeyValuePair<string, string>> blockedSamplingPoints = this._settingsManager.GetBlockedSamplingPoints();
            bool exist = blockedSamplingPoints.Where(bs => bs.Key == interviewerId && bs.Value == uniqueId).Any();

            if (!exist)
            {
                blockedSamplingPoints.Add(new KeyValuePair<string, string>(interviewerId, uniqueId));
                this._settingsManager.SetBlockedSamplingPoints(blockedSamplingPoints);
            }
        }
        else
        {
            IList<KeyValuePair<string, string>> blockedSurveys = this._settingsManager.GetBlockedSurveys();
            bool exist = blockedSurveys.Where(bs => bs.Key == interviewerId && bs.Value == this._currentUser.SurveyId).Any();

            if (!exist)
            {
                blockedSurveys.Add(new KeyValuePair<string, string>(interviewerId, this._currentUser.SurveyId));
                this._settingsManager.SetBlockedSurveys(blockedSurveys);
            }
        }
    }

    /// <summary>
    /// Reports false and ignores writes while there is no view model; otherwise it reads and writes
    /// the view model's flag.
    /// </summary>
    public bool ShowBusy
    {
        get { return ViewModel != null && ViewModel.ShowBusy; }
        set
        {
            if (ViewModel != null)
                ViewModel.ShowBusy = value;
        }
    }
    /// <summary>
    /// Implemented explicitly, so it is reachable only through IBusiable. Like ShowBusy, it defers
    /// to the view model.
    /// </summary>
    bool IBusiable.IsBusy
    {
        get { return ViewModel != null && ViewModel.IsBusy; }
        set
        {
            if (ViewModel != null)
                ViewModel.IsBusy = value;
        }
    }
}
