/*
 * Lets the interviewer pick quota levels from a tree and start an interview from that selection.
 * Each time the page appears it builds a new view model and new commands. About 200 ms later the
 * appearing command loads the quota through GetQuotaAction and hands the result to
 * OnGetQuotaAction, which passes it to the view model and reacts to any join-count update. The
 * start command collects the selected node ids into the view model's level list, sends them to the
 * prepare-interviewing function, and navigates to the web UI when that succeeds. The ViewModel
 * field is the state every step shares, and it is set to null when the page disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Helpers;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.Quota;
using Nfield.Capi.Client.Forms.ViewModels.Root;
using Serilog;
using TordeRia;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.Quota
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuotaListViewPage : ContentPage, IBusiable
    {
        /// <summary>
        /// Recreated on every appearance and cleared on disappearance. ShowBusy, IsBusy and
        /// OnGetQuotaAction check it for null, but the start command and TapItem use it directly.
        /// </summary>
        internal QuotaListViewModel ViewModel;
        internal ICommand AppearingCommand { get; set; }
        internal ICommand StartCommand { get; set; }
        internal ICommand UpdateCountsCommand { get; set; }
        private readonly ILogger _logger;
        private readonly ICommandFactory _commandFactory;
        private readonly IGetQuotaFuction _getQuotaFuction;
        private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
        private readonly IQuotaNodeHelper _quotaNodeHelper;
        private readonly IUpdateJoinTargetsCountsFunction _updateJoinTargetsCountsFunction;
        private readonly ISettingsManager _settingsManager;
        private readonly ICurrentUser _currentUser;
        /// <summary>
        /// Holds the quota loaded by GetQuotaAction. For join quotas it is overwritten by a second
        /// read taken after the counts are updated.
        /// </summary>
        internal QuotaItem _quotaItem;
        private readonly IMainNavigationPage _mainNavigationPage;

        /// <summary>
        /// While no view model exists, for example after the page has disappeared, this reads false
        /// and ignores writes.
        /// </summary>
        public bool ShowBusy
        {
            get { return ViewModel != null && ViewModel.ShowBusy; }
            set { if (ViewModel != null) ViewModel.ShowBusy = value; }
        }

        /// <summary>
        /// Explicit IBusiable implementation that handles a missing view model the same way
        /// ShowBusy does.
        /// </summary>
        bool IBusiable.IsBusy
        {
            get { return ViewModel != null && ViewModel.IsBusy; }
            set { if (ViewModel != null) ViewModel.IsBusy = value; }
        }

        public QuotaListViewPage(
            ILogger logger,
            IMainNavigationPage mainNavigationPage,
            ICommandFactory commandFactory,
            IGetQuotaFuction getQuotaFuction,
            IQuotaNodeHelper quotaNodeHelper, 
            IUpdateJoinTargetsCountsFunction updateJoinTargetsCountsFunction,
            ISettingsManager settingsManager,
            IPrepareInterviewingFunction prepareInterviewingFunction,
            ICurrentUser currentUser)
        {
            // Every dependency is null-checked before any field is assigned, so a bad argument
            // leaves nothing half-stored.
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(getQuotaFuction, "getQuotaFuction");
            Ensure.ArgumentNotNull(quotaNodeHelper, "quotaNodeHelper");
            Ensure.ArgumentNotNull(updateJoinTargetsCountsFunction, "updateJoinTargetsCountsFunction");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(prepareInterviewingFunction, "prepareInterviewingFunction");
            Ensure.ArgumentNotNull(currentUser, "currentUser");


            // Log entries are tagged with the runtime type of the page.
            _logger = logger.ForContext(GetType());

            _commandFactory = commandFactory;
            _getQuotaFuction = getQuotaFuction;
            _prepareInterviewingFunction = prepareInterviewingFunction;
            _quotaNodeHelper = quotaNodeHelper;
            _updateJoinTargetsCountsFunction = updateJoinTargetsCountsFunction;
            _settingsManager = settingsManager;
            _currentUser = currentUser;
            _mainNavigationPage = mainNavigationPage;

            InitializeComponent();

        }

        protected override void OnAppearing()
        {
            // Must run before SetUpCommands and before the delayed appearing command, because the
            // commands read the ViewModel field when they execute.
            SetUpBindingContext();
            SetUpCommands();
            // The quota load starts on a thread-pool task about 200 ms after appearing, so
            // OnAppearing returns without waiting for it.
            Task.Run(async () =>
            {
                await Task.Delay(200).ConfigureAwait(true);
                AppearingCommand.Execute(null);
            });
        }

        protected override void OnDisappearing()
        {
            // A quota result that arrives after this point finds no view model and is dropped by
            // OnGetQuotaAction.
            ViewModel = null;
        }

        internal void SetUpBindingContext()
        {
            // The binding context and the field share one new instance, so selection state from an
            // earlier visit does not carry over.
            BindingContext = ViewModel = new QuotaListViewModel(_logger,_quotaNodeHelper, _currentUser);
            ViewModel.HasShadow = true;
        }

        internal void SetUpCommands()
        {
            // GetQuotaAction produces the QuotaItem, and OnGetQuotaAction receives it.
            AppearingCommand = _commandFactory.CreateAsync<QuotaItem>(this, "AppearingCommand", GetQuotaAction, OnGetQuotaAction, true, true);
            StartCommand = _commandFactory.Create(this, "TapStartCommand", async id =>
            {
                if (!ViewModel.IsValidSelection)
                    return;

                // Rebuilds QuotaSelectedLevels from the tree. For example, collected ids "A" and
                // "A1" become QuotaLevels "A;A1".
                PrepareSelectedLevels(ViewModel.TreeNodeData, ViewModel.QuotaSelectedLevels);

                var startInterviewContext = new StartInterviewCommandParameter
                {
                    HasWorkPackage = true,
                    IsTest = false,
                    IsInterviewingResuming = false,
                    SurveyId = _currentUser.SurveyId,
                    QuotaLevels = string.Join(";",ViewModel.QuotaSelectedLevels),
                    SamplingPointId = _currentUser.SamplingPointId,
                    AddressId = _currentUser.AddressId
                };

                var takeNext = await _prepareInterviewingFunction.ExecuteAsync(startInterviewContext, _currentUser.InterviewerId).ConfigureAwait(true);

                // Nothing changes and no navigation happens unless the prepare function returns
                // true.
                if (takeNext)
                {
                    _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(StartInterviewType.Quota, _currentUser);
                    // With an address, this quota page is popped before the web UI is opened.
                    // Without one, the page stays on the stack and the selection is marked
                    // invalid, so a repeated tap on this view model returns early.
                    if (!string.IsNullOrEmpty(_currentUser.AddressId))
                        await _mainNavigationPage.PopAsync(null, false).ConfigureAwait(false);
                    else
                        ViewModel.IsValidSelection = false;
                    await _mainNavigationPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);

                }
            });
        }

        internal void TapStartCommand(object sender, EventArgs e)
        {
            // Forwards the tapped element as the command parameter, which the start command does
            // not read.
            StartCommand.Execute(sender);
        }

        internal void TapItem(object sender, ItemTappedEventArgs e)
        {
            ViewModel.OnElementClicked(e);
        }

        /// <summary>
        /// Ids are always added to ViewModel.QuotaSelectedLevels, so the top-level caller passes
        /// that same list to have it cleared first. The recursive calls pass null, so the ids
        /// gathered so far are not wiped partway through the walk.
        /// </summary>
        internal void PrepareSelectedLevels(IList<TreeNodeItem> treeItems, List<string> currentSelection)
        {
            if (currentSelection != null) currentSelection.Clear();
            if (treeItems != null)
            {
                foreach (var item in treeItems)
                {
                    PrepareSelectedLevels(item);

                }
            }
        }

        /// <summary>
        /// Adds the ids of the node's selected children. From each selected child C, the walk goes
        /// through the outer overload to C's children, so it is C's grandchildren that are examined
        /// next, while C's children themselves are never added. For example,
        /// root→A(selected)→X→X1(selected) yields [A, X1]. Nodes that are not expandable, or that
        /// have no children, add nothing.
        /// </summary>
        private void PrepareSelectedLevels(TreeNodeItem treeItem)
        {
            if (treeItem.IsExpandable && treeItem.Children != null)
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

        internal async Task<QuotaItem> GetQuotaAction()
        {
            // The quota is read synchronously.
            _quotaItem = _getQuotaFuction.Execute();

            // For join quotas, the counts for the current survey and sampling point are updated
            // first. The outcome is stored on the view model for OnGetQuotaAction, and the quota
            // is read again so it reflects the new counts.
            if (_quotaItem.Type == QuotaType.Join)
            {
                ViewModel.UpdateJoinTargetsCountsResult = (await _updateJoinTargetsCountsFunction.ExecuteAsync(_currentUser.SurveyId, _currentUser.SamplingPointId).ConfigureAwait(true));
                _quotaItem = _getQuotaFuction.Execute();
            }

            return _quotaItem;
        }

        internal void OnGetQuotaAction(QuotaItem result)
        {
            _logger.Debug(string.Format("Running OnGetQuotaAction params: {0}", result));

            // Skips all handling if the page disappeared while the load was running.
            if (ViewModel == null)
                return;

            // The processing is not awaited, so the toast or block below can happen before it
            // finishes.
            ViewModel.ProcessGetQuotaListResultAsync(result).ConfigureAwait(true);

            if (result.Type == QuotaType.Join)
            {
                // Updated, Failed and NoNetwork only show a toast. SamplingPointUnassigned records
                // a block and leaves the page with an error result. Any other value does nothing.
                switch (ViewModel.UpdateJoinTargetsCountsResult)
                {
                    case UpdateJoinTargetsCountsResult.Updated:
                        ShowHigherNotification(StringResources.quota_toast_sync_success);
                        return;
                    case UpdateJoinTargetsCountsResult.Failed:
                        ShowHigherNotification(StringResources.quota_toast_sync_failed);
                        return;
                    case UpdateJoinTargetsCountsResult.NoNetwork:
                        ShowHigherNotification(StringResources.quota_toast_sync_no_network);
                        return;
                    case UpdateJoinTargetsCountsResult.SamplingPointUnassigned:
                        BlockElement(_currentUser.InterviewerId);
                        _mainNavigationPage.PopAsync(new ViewResult(ViewResultType.Error, StringResources.quota_toast_sync_unassigned), false).ConfigureAwait(true);
                        break;
                }

            }


        }
        private void ShowHigherNotification(string notification)
        {
            // Shows the toast in the higher position.
            BaseContent.ShowToast(notification, BaseContentView.ToastPosition.Higher);
        }

        /// <summary>
        /// The block is keyed by interviewer. With a sampling point, the stored value is the survey
        /// id joined directly to the sampling point id, so survey "S1" with point "P7" stores
        /// "S1P7". Without a sampling point, the survey id alone is stored. An identical pair is
        /// never added twice, and settings are written only when a new pair is added.
        /// </summary>
        private void BlockElement(string interviewerId)
        {
            if (!string.IsNullOrEmpty(_currentUser.SamplingPointId))
            {
                var uniqueId = _currentUser.SurveyId + _currentUser.SamplingPointId;

                var blockedSamplingPoints = _settingsManager.GetBlockedSamplingPoints();

                if (!blockedSamplingPoints.Where(bs => bs.Key == interviewerId && bs.Value == uniqueId).Any())
                {
                    blockedSamplingPoints.Add(new KeyValuePair<string, string>(interviewerId, uniqueId));
                    _settingsManager.SetBlockedSamplingPoints(blockedSamplingPoints);
                }
            }
            else
            {
                var blockedSurvey = _settingsManager.GetBlockedSurveys();

                if (!blockedSurvey.Where(bs => bs.Key == interviewerId && bs.Value == _currentUser.SurveyId).Any())
                {
                    blockedSurvey.Add(new KeyValuePair<string, string>(interviewerId, _currentUser.SurveyId));
                    _settingsManager.SetBlockedSurveys(blockedSurvey);
                }
            }
        }
    }
}
