/*
 * Shows the current survey's quota as a tree, lets the interviewer pick quota levels, and starts
 * an interview with them. On each appearance a new view model is bound. After a short background
 * delay AppearingCommand runs: CreateTreeNodeViews builds the node data from the quota work
 * package JSON, and OnGetQuotaAction puts the resulting views into the root layout. For join
 * quotas the target counts are synced first and the tree is rebuilt. Node views report selection
 * changes through OnUpdateSelection, which revalidates. StartCommand joins the selected node ids
 * with semicolons and passes them to interview preparation. _treeNodeData, _quotaItem and
 * _quotaSelectedLevels carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeRia;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Helpers;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.QuotaOld;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Nfield.Capi.Client.Forms.Views.QuotaOld
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuotaOldTreeViewPage : ContentPage, IBusiable
    {
        /// <summary>
        /// Milliseconds that OnAppearing waits on a background task before it executes
        /// AppearingCommand.
        /// </summary>
        private const int SCREEN_INITIAL_WAITING_TIME_MS = 200;

        /// <summary>
        /// Replaced on every appearance and set to null in OnDisappearing, so code that resumes
        /// after an await checks it for null before using it.
        /// </summary>
        internal QuotaOldTreeViewModel ViewModel;

        private readonly ILogger _logger;

        private readonly ICommandFactory _commandFactory;

        private readonly IGetQuotaFuction _getQuotaFuction;

        private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;

        private readonly IQuotaOldCheckerHelper _quotaCheckerHelper;

        private readonly IQuotaOldNodeHelper _quotaNodeHelper;

        private readonly IQuotaOldAnimationHelper _quotaAnimationHelper;

        private readonly IUpdateJoinTargetsCountsFunction _updateJoinTargetsCountsFunction;

        private readonly ISettingsManager _settingsManager;

        private readonly ICurrentUser _currentUser;

        private readonly IMainNavigationPage _mainNavigationPage;

        /// <summary>
        /// Root nodes of the quota tree, one per entry of the work package's "attributes" array.
        /// GetQuotaItems rebuilds them, and validation, indentation and start all walk them.
        /// </summary>
        internal IList<TreeNodeOldItem> _treeNodeData;

        /// <summary>
        /// Set by GetQuotaItems; CreateTreeNodeViews sets it to null first, so it is null until the
        /// quota has been fetched again.
        /// </summary>
        internal QuotaItem _quotaItem;

        /// <summary>
        /// Outcome of the latest join-target sync; OnGetQuotaAction reads it only when the quota
        /// type is JoinQuota.
        /// </summary>
        private UpdateJoinTargetsCountsResult _updateJoinTargetsCountsResult;

        /// <summary>
        /// Ids of selected child nodes in tree-walk order. StartCommand joins them with ";" into
        /// QuotaLevels, so two selected levels "a" and "b" give "a;b".
        /// </summary>
        internal List<string> _quotaSelectedLevels = new List<string>();

        /// <summary>
        /// Deepest level that CreateNodesCascade reports across all root attributes;
        /// CreateTreeNodeViews resets it to 0 before each rebuild.
        /// </summary>
        internal int _maxLevel;
        /// <summary>
        /// When the tree is deeper than IndentationMaxDefaultLevel, the per-level indent is scaled
        /// so the deepest level stays at 3 × 40 = 120. For a _maxLevel of 6 this gives 120 / 6 = 20
        /// per level.
        /// </summary>
        internal int IndentationMaxDefaultLevel = 3;
        internal double IndentationDefaultSize = 40;

        public QuotaOldTreeViewPage(
            ILogger logger,
            IMainNavigationPage mainNavigationPage,
            ICommandFactory commandFactory,
            IGetQuotaFuction getQuotaFuction,
            IQuotaOldCheckerHelper quotaCheckerHelper,
            IQuotaOldAnimationHelper quotaAnimationHelper,
            IQuotaOldNodeHelper quotaNodeHelper,
            IUpdateJoinTargetsCountsFunction updateJoinTargetsCountsFunction,
            ISettingsManager settingsManager,
            IPrepareInterviewingFunction prepareInterviewingFunction,
            ICurrentUser currentUser)
        {
            // Every injected dependency is checked before any UI is created.
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(mainNavigationPage, "mainNavigationPage");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(getQuotaFuction, "getQuotaFuction");
            Ensure.ArgumentNotNull(quotaCheckerHelper, "quotaCheckerHelper");
            Ensure.ArgumentNotNull(quotaNodeHelper, "quotaNodeHelper");
            Ensure.ArgumentNotNull(updateJoinTargetsCountsFunction, "updateJoinTargetsCountsFunction");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(prepareInterviewingFunction, "prepareInterviewingFunction");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(quotaAnimationHelper, "quotaAnimationHelper");

            InitializeComponent();

            // Log entries from this page carry its type as context.
            _logger = logger.ForContext(GetType());
            _commandFactory = commandFactory;
            _getQuotaFuction = getQuotaFuction;
            _prepareInterviewingFunction = prepareInterviewingFunction;
            _quotaCheckerHelper = quotaCheckerHelper;
            _quotaNodeHelper = quotaNodeHelper;
            _quotaAnimationHelper = quotaAnimationHelper;
            _updateJoinTargetsCountsFunction = updateJoinTargetsCountsFunction;
            _settingsManager = settingsManager;
            _currentUser = currentUser;
            _mainNavigationPage = mainNavigationPage;

            // CreateTreeNodeViews produces the node views, and OnGetQuotaAction receives that list
            // and renders it.
            AppearingCommand = commandFactory.CreateAsync(
                this, 
                "AppearingCommand",  
                CreateTreeNodeViews, 
                OnGetQuotaAction, 
                true, 
                true);

            StartCommand = commandFactory.Create(this, "TapStartCommand", async id =>
            {
                // Nothing happens unless the current tree satisfies ValidateSelectedGroup.
                if (ViewModel.IsValidSelection)
                {
                    // Rebuilds the id list from the tree's current Selected flags. Validation also
                    // appends ids to the same list, so it has to be refilled first.
                    PrepareSelectedLevels(_treeNodeData, _quotaSelectedLevels);

                    var startInterviewParameter = new StartInterviewCommandParameter
                    {
                        HasWorkPackage = true,
                        IsTest = false,
                        IsInterviewingResuming = false,
                        SurveyId = _currentUser.SurveyId,
                        QuotaLevels = string.Join(";", _quotaSelectedLevels),
                        SamplingPointId = _currentUser.SamplingPointId,
                        AddressId = _currentUser.AddressId
                    };

                    // ConfigureAwait(true) resumes on the captured context, so the navigation
                    // steps that follow run where the command was started.
                    bool openInterviewResult =
                        await
                            _prepareInterviewingFunction.ExecuteAsync(
                                startInterviewParameter,
                                _currentUser.InterviewerId).ConfigureAwait(true);

                    if (openInterviewResult)
                    {
                        _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(
                            StartInterviewType.StartInterview,
                            _currentUser);

                        // With an address set, the page is popped. Otherwise the tree and the
                        // selection are reset on this page.
                        if (!string.IsNullOrEmpty(_currentUser.AddressId))
                        {
                            await _mainNavigationPage.PopAsync().ConfigureAwait(false);
                        }
                        else
                        {
                            _quotaNodeHelper.ExpandAll = false;
                            // Clearing the layout's children is marshalled to the main thread
                            // because the command may resume elsewhere.
                            Device.BeginInvokeOnMainThread(
                                () =>
                                {
                                    TreeRootItemsStackLayout.Children.Clear();
                                });
                            _quotaSelectedLevels.Clear();
                            ViewModel.IsValidSelection = false;
                        }
                        
                        await _mainNavigationPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
                    }
                }
            });

        }

        #region Public Properties

        public ICommand AppearingCommand { get; }

        public ICommand StartCommand { get; }

        public ICommand UpdateCountsCommand { get; }

        /// <summary>
        /// Forwards to the view model. It reads false and ignores writes while the view model is
        /// null, which happens after the page has disappeared.
        /// </summary>
        public bool ShowBusy
        {
            get { return ViewModel != null && ViewModel.ShowBusy; }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.ShowBusy = value;
                }
            }
        }

        bool IBusiable.IsBusy
        {
            get { return ViewModel != null && ViewModel.IsBusy; }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.IsBusy = value;
                }
            }
        }

        #endregion Public Properties

        #region Protected Methods Overrides

        /// <summary>
        /// Creates and binds a fresh view model each time, then loads the tree asynchronously.
        /// </summary>
        protected override void OnAppearing()
        {
            SetUpBindingContext();

            // Task.Run keeps the delay off the UI thread, so AppearingCommand is executed from a
            // background thread.
            Task.Run(async () =>
            {
                await Task.Delay(SCREEN_INITIAL_WAITING_TIME_MS).ConfigureAwait(true);
                AppearingCommand.Execute(this);
            });
        }

        protected override void OnDisappearing()
        {
            // Dropping the view model signals code still awaiting, such as the join sync in
            // CreateTreeNodeViews, that the page is gone.
            ViewModel = null;
        }

        #endregion Protected Methods Overrides

        #region Internal Methods

        internal void SetUpBindingContext()
        {
            ViewModel = new QuotaOldTreeViewModel(_logger);
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Event handler that forwards to StartCommand, passing the sender as the command
        /// parameter.
        /// </summary>
        internal void TapStartCommand(object sender, EventArgs e)
        {
            StartCommand.Execute(sender);
        }
        #endregion Internal Methods

        #region Action Methods

        /// <summary>
        /// Resets all tree state, fetches and builds the node data, and syncs join counts when
        /// needed. It then validates the preselection, scales indentation for deep trees and wraps
        /// each root node in a view wired to OnUpdateSelection. The parameter is not used.
        /// </summary>
        public async Task<IList<QuotaOldTreeNodeContentView>> CreateTreeNodeViews(object a)
        {
            _logger.Debug("Running RenderTreeNodeViews");

            _quotaItem = null;
            _quotaNodeHelper.ExpandAll = false;
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    TreeRootItemsStackLayout.Children.Clear();
                });
            _quotaSelectedLevels.Clear();
            // The old list is emptied before GetQuotaItems replaces it.
            _treeNodeData?.Clear();
            _maxLevel = 0;

            _treeNodeData = GetQuotaItems();

            // _quotaItem was assigned inside GetQuotaItems above.
            if (_quotaItem.Type == QuotaType.JoinQuota)
            {
                UpdateJoinTargetsCountsResult updateResult = await
                    _updateJoinTargetsCountsFunction.ExecuteAsync(
                        _currentUser.SurveyId, 
                        _currentUser.SamplingPointId).ConfigureAwait(true);

                // The page may have been left while syncing, which drops the view model.
                if (ViewModel == null)
                {
                    return new List<QuotaOldTreeNodeContentView>();
                }

                _updateJoinTargetsCountsResult = updateResult;
                // Rebuilt so the nodes come from the quota item fetched after the sync.
                _treeNodeData = GetQuotaItems();
            }
            
            // Preselected nodes can already make the selection valid before any tap.
            ViewModel.IsValidSelection = ValidateSelectedGroup(_treeNodeData);

            if (_maxLevel > IndentationMaxDefaultLevel)
            {
                var newIdentation = (IndentationMaxDefaultLevel * IndentationDefaultSize) / _maxLevel;
                SetIdentation(_treeNodeData, newIdentation);
            }

            var contentViews = new List<QuotaOldTreeNodeContentView>();

            if (_treeNodeData == null)
            {
                return contentViews;
            }

            foreach (TreeNodeOldItem rootNode in _treeNodeData)
            {
                contentViews.Add(new QuotaOldTreeNodeContentView(_logger, _commandFactory, rootNode, _quotaAnimationHelper, OnUpdateSelection));
            }

            return contentViews;
        }

        /// <summary>
        /// Parses the quota item's WorkPackage JSON. A total node is created from the whole
        /// structure at level -1, and each "attributes" entry becomes a root node cascade with that
        /// total node's id as its only parent id. It needs a non-null ViewModel and records the
        /// deepest level in _maxLevel.
        /// </summary>
        private IList<TreeNodeOldItem> GetQuotaItems()
        {
            _logger.Debug("Getting SurveyQuota");
            var quotaRootItems = new ObservableCollection<TreeNodeOldItem>();

            _quotaItem = _getQuotaFuction.Execute();
            var quotaFullStructure = Newtonsoft.Json.Linq.JObject.Parse(_quotaItem.WorkPackage);

            // "$..isPreselected" searches every depth. ExpandAll becomes true when at least one
            // such token is true.
            _quotaNodeHelper.ExpandAll = quotaFullStructure.SelectTokens("$..isPreselected").FirstOrDefault(v => (bool)v) != null;
            ViewModel.TotalTargetNodeItem = _quotaNodeHelper.CreateNode(quotaFullStructure, -1, null, IndentationDefaultSize);

            foreach (var obj in quotaFullStructure["attributes"])
            {
                (var currentNode, var maxLevel) = _quotaNodeHelper.CreateNodesCascade(obj, 0, new List<string>(){ViewModel.TotalTargetNodeItem.Id}, IndentationDefaultSize, true);
                quotaRootItems.Add(currentNode);

                if (maxLevel > _maxLevel)
                {
                    _maxLevel = maxLevel;
                }
            }

            return quotaRootItems;
        }

        #endregion Action Methods

        #region State Methods

         /// <summary>
         /// Called by a node view after its Selected flag changes. The checker helper updates the
         /// other node views in the layout, then the whole tree is revalidated.
         /// </summary>
         internal void OnUpdateSelection(QuotaOldTreeNodeContentViewModel sender)
         {
             _logger.Debug($"Running OnUpdateSelection invokef from {sender.NodeData.Title} value:{sender.NodeData.Selected}");

            if (sender.NodeData.Selected)
            {
                _quotaCheckerHelper.UpdateSelectedItems(TreeRootItemsStackLayout, sender.NodeData.ParentsIds, sender.NodeData.Id);
            }
            else
            {
                _quotaCheckerHelper.UpdateUnselectItems(TreeRootItemsStackLayout, sender.NodeData.Id);
            }

            ViewModel.IsValidSelection = ValidateSelectedGroup(_treeNodeData);
        }

        /// <summary>
        /// An expandable, mandatory node with children is valid only if it has a selected child
        /// whose own children are valid. Only the first selected child is checked, and its id is
        /// appended to _quotaSelectedLevels. Any other node counts as valid.
        /// </summary>
        private bool ValidateSelectionItem(TreeNodeOldItem treeItem)
        {         
            if (treeItem.IsExpandable && !treeItem.IsSelectionOptional && treeItem.Children != null)
            {
                foreach (var subChild in treeItem.Children)
                {
                    if (subChild.Selected)
                    {
                        _quotaSelectedLevels.Add(subChild.Id);
                        return ValidateSelectedGroup(subChild.Children);
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true for null or empty input and stops at the first invalid item. For example,
        /// roots [A, B] with A invalid return false without visiting B.
        /// </summary>
        private bool ValidateSelectedGroup(IList<TreeNodeOldItem> treeItems)
        {
            var isValidGroup = true;

            if (treeItems != null)
            {
                foreach (TreeNodeOldItem treeItem in treeItems)
                {
                    isValidGroup = ValidateSelectionItem(treeItem);

                    if (!isValidGroup)
                    {
                        break;
                    }
                }
            }

            return isValidGroup;
        }

        /// <summary>
        /// Clears the list it is given, then walks the roots. Ids are always added to
        /// _quotaSelectedLevels, whichever list is passed.
        /// </summary>
        internal void PrepareSelectedLevels(IList<TreeNodeOldItem> treeItems, List<string> currentSelection)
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
        /// Unlike validation, this ignores IsSelectionOptional and collects every selected child.
        /// For root A with selected A1, whose selected child is A1x, it adds A1 and then A1x. The
        /// nested calls pass null so the list is not cleared midway.
        /// </summary>
        private void PrepareSelectedLevels(TreeNodeOldItem treeItem)
        {
            if (treeItem.IsExpandable && treeItem.Children != null)
            {
                foreach (TreeNodeOldItem subChild in treeItem.Children)
                {
                    if (subChild.Selected)
                    {
                        _quotaSelectedLevels.Add(subChild.Id);
                        PrepareSelectedLevels(subChild.Children, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each node's indent to the per-level size times its Level, recursing into children.
        /// With a size of 20, a node at level 3 gets 60.
        /// </summary>
        private void SetIdentation(IList<TreeNodeOldItem> treeNodeData, double newIdentation)
        {
            foreach(var rootNode in treeNodeData)
            {
               rootNode.Indentation = newIdentation * rootNode.Level;
               SetIdentation(rootNode.Children, newIdentation);
            }
        }

        /// <summary>
        /// Renders the views, then for join quotas reports the sync outcome as a toast.
        /// InterviewerNotInWave instead blocks the survey or sampling point for this interviewer
        /// and pops the page with an error result. Other outcomes show nothing.
        /// </summary>
        internal void OnGetQuotaAction(IList<QuotaOldTreeNodeContentView> result)
         {
            _logger.Debug($"Running OnGetQuotaAction params: {result}");

            RenderRootLayout(result);

            if (_quotaItem.Type == QuotaType.JoinQuota)
            {
                switch (_updateJoinTargetsCountsResult)
                {
                    case UpdateJoinTargetsCountsResult.Success:
                    {
                        ShowHigherNotification(StringResources.quota_toast_sync_success);
                        break;
                    }
                    case UpdateJoinTargetsCountsResult.Fail:
                    {
                        ShowHigherNotification(StringResources.quota_toast_sync_failed);
                        break;
                    }
                    case UpdateJoinTargetsCountsResult.InterviewerNotConnectedToServer:
                    {
                        ShowHigherNotification(StringResources.quota_toast_sync_no_network);
                        break;
                    }
                    case UpdateJoinTargetsCountsResult.InterviewerNotInWave:
                    {
                        BlockElement(_currentUser.InterviewerId);
                        _mainNavigationPage.PopAsync(new ViewResult(ViewResultType.Error, StringResources.quota_toast_sync_unassigned), false).ConfigureAwait(true);
                        break;
                    }
                }
            }
         }

        private void ShowHigherNotification(string notification)
        {
           // Toasts are shown at the Higher position of the base content view.
           BaseContent.ShowToast(notification, BaseContentView.ToastPosition.Higher);
        }

        /// <summary>
        /// With a sampling point, the pair (interviewer, survey id + sampling point id) is stored,
        /// so "S1" and "P2" give "S1P2". Without one, the pair (interviewer, survey id) is stored.
        /// A pair is saved only if it is not already in the list, so repeated calls add no
        /// duplicates.
        /// </summary>
        private void BlockElement(string interviewerId)
        {
            if (!string.IsNullOrEmpty(_currentUser.SamplingPointId))
            {
                var uniqueId = _currentUser.SurveyId + _currentUser.SamplingPointId;
                var blockedSamplingPoints = _settingsManager.GetBlockedSamplingPoints();

                if (blockedSamplingPoints.Where(x => x.Key == interviewerId && x.Value == uniqueId).Any() == false)
                {
                    blockedSamplingPoints.Add(new KeyValuePair<string, string>(interviewerId, uniqueId));
                    _settingsManager.SetBlockedSamplingPoints(blockedSamplingPoints);
                }
            }
            else
            {
                var blockedSurveys = _settingsManager.GetBlockedSurveys();

                if (blockedSurveys.Where(x => x.Key == interviewerId && x.Value == _currentUser.SurveyId).Any() == false)
                {
                    blockedSurveys.Add(new KeyValuePair<string, string>(interviewerId, _currentUser.SurveyId));
                    _settingsManager.SetBlockedSurveys(blockedSurveys);
                }
            }
        }

        /// <summary>
        /// Replaces all children of the root layout with the given views, in order.
        /// </summary>
        private void RenderRootLayout(IList<QuotaOldTreeNodeContentView> contentViews)
        {
            TreeRootItemsStackLayout.Children.Clear();

            foreach (var nodeContentView in contentViews)
            {
                TreeRootItemsStackLayout.Children.Add(nodeContentView);
            }
         }

        #endregion State Methods

    }
}
