/*
 * Turns a quota work package into a flat, tappable list built from a tree of quota variables and
 * their option values, and tracks whether the current picks make a complete selection.
 * ProcessGetQuotaListResultAsync parses the package's JSON into TreeNodeData through
 * IQuotaNodeHelper, then flattens that tree into QuotaList, ending with a cell flagged IsLastItem.
 * Taps go through OnElementClicked. It either selects an option, which collapses the option's
 * siblings and lists its children under the variable's cell, or it clears a selected variable,
 * which lists its options again and removes the cells nested below them. After each tap
 * QuotaSelectedLevels is cleared and IsValidSelection is recomputed from TreeNodeData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Maui.Helpers;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Nfield.Capi.Client.Maui.ViewModels.Quota;
using Nfield.Capi.Client.Maui.Views;
using TordeRia;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Root
{
    public class QuotaListViewModel : BaseListViewModel, IExpectResult
    {
        internal SignInParameter _signInParam;
        /// <summary>
        /// Top-level variable nodes of the current work package, one per entry of the JSON
        /// "attributes" array; rebuilt on each ProcessGetQuotaListResultAsync call.
        /// </summary>
        internal IList<TreeNodeItem> TreeNodeData = new List<TreeNodeItem>();
        private readonly ILogger _logger;
        private readonly IQuotaNodeHelper _quotaNodeHelper;
        private readonly ICurrentUser _currentUser;

        private string _notificationText = string.Empty;

        /// <summary>
        /// Filled only as a side effect of validation, with the id of each selected child met on
        /// the way down; callers clear it before validating from the root so ids from older
        /// selections don't pile up.
        /// </summary>
        internal List<string> QuotaSelectedLevels = new List<string>();
        public UpdateJoinTargetsCountsResult UpdateJoinTargetsCountsResult;
        private bool _isValidSelection;
        private TreeNodeItem _totalTargetNodeItem;

        public TreeNodeItem TotalTargetNodeItem
        {
            get => _totalTargetNodeItem;
            set
            {
                _totalTargetNodeItem = value;
                OnPropertyChanged(nameof(TotalTargetNodeItem));
            }
        }

        public bool IsValidSelection
        {
            get => _isValidSelection;
            set
            {
                _isValidSelection = value;
                OnPropertyChanged(nameof(IsValidSelection));
            }
        }

        public string NotificationText
        {
            get => _notificationText;
            set
            {
                _notificationText = value;
                OnPropertyChanged(nameof(NotificationText));
            }
        }

        public IList<QuotaItem> QupotaItems { get; internal set; }
        /// <summary>
        /// Flat display order: a variable's cell comes before the cells of its options, and the tap
        /// handlers rely on that order to find insertion points.
        /// </summary>
        internal ObservableCollection<ListQuotaItemViewCellModel> _quotaList;

        public ObservableCollection<ListQuotaItemViewCellModel> QuotaList
        {
            get => _quotaList;
            private set
            {
                _quotaList = value;
                OnPropertyChanged(nameof(QuotaList));
            }
        }

        public QuotaListViewModel(ILogger logger, IQuotaNodeHelper quotaNodeHelper, ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(quotaNodeHelper, nameof(quotaNodeHelper));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _logger = logger.ForContext(GetType());
            _quotaNodeHelper = quotaNodeHelper;
            _currentUser = currentUser;
            LoadingText = StringResources.quota_loading;
            QuotaList = new ObservableCollection<ListQuotaItemViewCellModel>();
            // Clears any earlier target so nothing navigates on a URL left from a previous
            // interview start.
            _currentUser.NavigationUrl = null;
        }

        /// <summary>
        /// Navigates to WebUI for starting the interview
        /// </summary>
        /// <param name="survey">The survey to start the interview for</param>
        public async Task NavigateToStartInterview(SurveyItem survey)
        {
            // A null survey leaves SurveyId null instead of throwing.
            _currentUser.SurveyId = survey?.SurveyId;
            _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(StartInterviewType.Start,
                _currentUser);
            // The URL is built from _currentUser, so SurveyId has to be set before
            // GetStartInterviewNavigationUrl runs.
            await RootPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
        }

        public async Task ProcessGetQuotaListResultAsync(QuotaItem result)
        {
            _logger.Debug($"ProcessGetQuotaListResult result: {result}");
            // Both the tree and the flat list are emptied first, so a second result replaces the
            // first rather than adding to it.
            TreeNodeData.Clear();
            QuotaSelectedLevels.Clear();
            var root = JObject.Parse(result.WorkPackage);
            QuotaList.Clear();
            // The JSON root becomes the total-target node at level -1, with no parent ids and no
            // variable id.
            TotalTargetNodeItem = _quotaNodeHelper.CreateNode(root, -1, new List<string>(), null);

            foreach (var item in root["attributes"])
            {
                // Each attribute hangs below the total-target node at level 0, taking its id as
                // the parent path and its variable id.
                var treeNodeItem = _quotaNodeHelper.CreateNodesCascade(item, 0, new List<string> { TotalTargetNodeItem.Id }, TotalTargetNodeItem.VariableId);
                TreeNodeData.Add(treeNodeItem);
            }

            // Validation runs before the list is built, because CreateCellListVariableItem can
            // mark variables Selected from preselected children and does not change the children
            // themselves.
            IsValidSelection = ValidateSelectedGroup(TreeNodeData);
            
            CreatCellListVariablesGroups(TreeNodeData);
        }

        private void CreatCellListVariablesGroups(IList<TreeNodeItem> items)
        {
            foreach (var element in items)
            {
                CreateCellListVariableItem(element);
            }

            // The closing cell is built from an empty JSON object and flagged IsLastItem, so it
            // always sits after every variable cell.
            var lastItem = _quotaNodeHelper.CreateNode(new JObject(), -1, new List<string>(), null);
            lastItem.IsLastItem = true;
            QuotaList.Add(new ListQuotaItemViewCellModel(lastItem));
        }

        /// <summary>
        /// Crawls (recursively) the TreeItems to create the QuotaList (ViewCells). This includes subs items of selected items.
        /// </summary>
        private void CreateCellListVariableItem(TreeNodeItem quotaItem, int index = -1)
        {
            // Only the first selected child counts; any later selected siblings are ignored here.
            var optionalSelected = quotaItem.Children?.FirstOrDefault(i => i.Selected);

            // A variable with a preselected option shows that option's title and counts on its own
            // cell, e.g. Gender with Male selected shows "Male" and Male's successful and
            // remaining counts.
            if (optionalSelected != null)
            {
                quotaItem.Selected = true;
                quotaItem.SelectedValue = optionalSelected.Title;
                quotaItem.SuccessfulCount = optionalSelected.SuccessfulCount;
                quotaItem.RemainingCount = optionalSelected.RemainingCount;
            }

            var quotaItemList = new ListQuotaItemViewCellModel(quotaItem);
            // An index of -1 appends; a non-negative index inserts and moves forward so later
            // cells keep their order after this one.
            if (index > -1)
            {
                QuotaList.Insert(index, quotaItemList);
                index++;
            }
            else
            {
                QuotaList.Add(quotaItemList);
            }

            // With no selection every option is listed under the variable, e.g. Gender, Male,
            // Female.
            if (optionalSelected == null)
            {
                foreach (var item in quotaItem.Children)
                {
                    var itemList = new ListQuotaItemViewCellModel(item);
                    if (index > -1)
                    {
                        QuotaList.Insert(index, itemList);
                        index++;
                    }
                    else
                    {
                        QuotaList.Add(itemList);
                    }
                }
            }
            else
            {
                // With a selection the options are hidden and only the selected option's
                // sub-variables are walked, each through a recursive call with the default index.
                foreach (var item in optionalSelected?.Children)
                {
                    CreateCellListVariableItem(item);
                }
            }
        }

        /// <summary>
        /// Validate if a list is valid for selection recursively
        /// </summary>
        private bool ValidateSelectionItem(TreeNodeItem treeItem)
        {
            // Only an expandable, required variable with children needs a pick; non-expandable
            // items, optional variables and childless ones pass.
            if (treeItem.IsExpandable && !treeItem.IsSelectionOptional && treeItem.Children != null)
            {
                foreach (var child in treeItem.Children)
                {
                    if (child.Selected)
                    {
                        // QuotaSelectedLevels is cleared before each validation from the root, so
                        // it holds only the ids of levels picked in the current tree.
                        QuotaSelectedLevels.Add(child.Id);
                        return ValidateSelectedGroup(child.Children);
                    }
                }

                // Required variable with no selected child: the whole selection is invalid.
                return false;
            }

            // Validity is decided by the first selected child only: its id is recorded and its
            // sub-variables must pass in turn.
            return true;
        }

        /// <summary>
        /// Validates if a given list group is validated properly for quota submition
        /// </summary>
        private bool ValidateSelectedGroup(IList<TreeNodeItem> treeItems)
        {
            // A null or empty group counts as valid; otherwise the loop stops at the first failing
            // item.
            var isValid = true;
            if (treeItems != null)
            {
                foreach (var item in treeItems)
                {
                    isValid = ValidateSelectionItem(item);
                    if (!isValid)
                    {
                        return isValid;
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Calculates the next list item to be shown based on current selection
        /// </summary>
        internal void OnElementClicked(ItemTappedEventArgs e)
        {
            var item = e.Item as ListQuotaItemViewCellModel;
            _logger.Debug($"Running OnUpdateSelection invoke from {item.ListItemData.Title} value:{item.ListItemData.Selected}");

            // Only two taps change anything: a selected variable cell is cleared, and an
            // unselected option is picked. Taps on unselected variables or on selected options
            // fall through to revalidation alone.
            if (item.ListItemData.IsExpandable && item.ListItemData.Selected)
            {
                // Clicked on a selected item
                OnElementVariableClicked(item);
            }
            else if (!item.ListItemData.IsExpandable && !item.ListItemData.Selected)
            {
                // Clicked on a unselected sub item
                OnElementSelectableQuotaClicked(item);
            }

            // Assigns ListItemData to itself so its setter runs again after the handlers have
            // changed the data's fields.
            item.ListItemData = item.ListItemData;
            // Cleared before revalidating so the list holds only the levels of the selection as it
            // now stands.
            QuotaSelectedLevels.Clear();
            IsValidSelection = ValidateSelectedGroup(TreeNodeData);
        }

        /// <summary>
        /// Behavior for when the Quota Variable is clicked (and unselected) for a sub item
        /// </summary>
        internal void OnElementVariableClicked(ListQuotaItemViewCellModel itemClicked)
        {
            // Clears the variable's shown value and counts, reversing what
            // OnElementSelectableQuotaClicked copied onto it.
            itemClicked.ListItemData.Selected = false;
            itemClicked.ListItemData.SelectedValue = string.Empty;
            itemClicked.ListItemData.SuccessfulCount = string.Empty;
            itemClicked.ListItemData.RemainingCount = string.Empty;
            // Options go right after the variable's cell; each is inserted after the one before
            // it, so they keep the tree's order.
            var indexOfClickedItem = QuotaList.IndexOf(itemClicked) + 1;

            foreach (var item in itemClicked.ListItemData.Children)
            {
                // Each re-listed option starts unselected; the cells of its nested variables are
                // then removed in the call below.
                var itemList = new ListQuotaItemViewCellModel(item) {ListItemData = {Selected = false}};
                QuotaList.Insert(indexOfClickedItem, itemList);
                indexOfClickedItem = QuotaList.IndexOf(itemList) + 1;

                //Needs to remove child list selected items
                UnselectCascadeItemsAndVariables(item.Children);
            }
        }

        /// <summary>
        /// Walks the subtree depth-first, clearing each node's selection, value and counts and
        /// removing at most one cell per node: the matching option cell, or the first variable cell
        /// with the same VariableId.
        /// </summary>
        private void UnselectCascadeItemsAndVariables(IList<TreeNodeItem> itemList)
        {
            foreach (var itemToUnselectAndRemove in itemList)
            {
                itemToUnselectAndRemove.Selected = false;
                itemToUnselectAndRemove.SelectedValue = string.Empty;
                itemToUnselectAndRemove.SuccessfulCount = string.Empty;
                itemToUnselectAndRemove.RemainingCount = string.Empty;
                var itemToRemove = QuotaList.FirstOrDefault(p => p.ListItemData.Id == itemToUnselectAndRemove.Id && !p.ListItemData.IsExpandable 
                                                                 || p.ListItemData.VariableId == itemToUnselectAndRemove.VariableId && p.ListItemData.IsExpandable);
                if (itemToRemove != null)
                {
                    QuotaList.Remove(itemToRemove);
                }

               UnselectCascadeItemsAndVariables(itemToUnselectAndRemove.Children);
            }
        }

        /// <summary>
        /// Behavior for when the Quota Variable is clicked (and selected) for a sub item
        /// </summary>
        internal void OnElementSelectableQuotaClicked(ListQuotaItemViewCellModel itemClicked)
        {
            // The first cell with the tapped option's VariableId is taken as the variable's cell,
            // since it is listed before its options.
            var listVariableForSelectedSubItem =
                QuotaList.FirstOrDefault(p => p.ListItemData.VariableId == itemClicked.ListItemData.VariableId);

            // Mark the selecteditem
            itemClicked.ListItemData.Selected = true;

            // Update the ListVariablevalueToupdate
            if (listVariableForSelectedSubItem != null)
            {
                // The variable cell takes the option's title and counts, e.g. Gender shows "Male"
                // with Male's counts.
                listVariableForSelectedSubItem.ListItemData.SelectedValue = itemClicked.ListItemData.Title;
                listVariableForSelectedSubItem.ListItemData.SuccessfulCount = itemClicked.ListItemData.SuccessfulCount;
                listVariableForSelectedSubItem.ListItemData.RemainingCount = itemClicked.ListItemData.RemainingCount;
                listVariableForSelectedSubItem.ListItemData.Selected = true;
                listVariableForSelectedSubItem.ListItemData = listVariableForSelectedSubItem.ListItemData;

            }

            // Remove all the items except the selected listVariable for selectedItem
            foreach (var item in QuotaList.Where(p =>
                p.ListItemData.VariableId == itemClicked.ListItemData.VariableId &&
                !p.ListItemData.IsExpandable).ToList())
            {
                // Every option cell of this variable is removed, including the tapped one, so only
                // the variable cell with its chosen value remains.
                QuotaList.Remove(item);
            }

            // If no variable cell was found, IndexOf gives -1 and the index becomes 0, the top of
            // the list.
            var indexOfClickedItem = QuotaList.IndexOf(listVariableForSelectedSubItem) + 1;

            // Iterate to create all the sub-items
            foreach (var item in itemClicked.ListItemData.Children)
            {
                var itemList = new ListQuotaItemViewCellModel(item) {ListItemData = {Selected = false}};
                // Each sub-variable of the picked option is listed below the variable's cell,
                // together with its own options or nested selection.
                CreateCellListVariableItem(item, indexOfClickedItem);
            }
        }

        #region IExpectResult Implementation
        /// <summary>
        /// A result returned to this view needs no handling; the task completes at once.
        /// </summary>
        public Task ProcessResultAsync(ViewResult viewResult)
        {
            return Task.CompletedTask;
        }
        #endregion
    }
}
