/*
 * Builds the address list that an interviewer sees and turns a tapped address into a navigation
 * decision. A subclass supplies the empty-list title and the per-item image, texts and tint
 * through SetItemValues. ProcessGetAddressesListResult must run first: it stores the addresses in
 * _addressList and rebuilds AllAddressObservableList, and the lookups in
 * PrepareAndGetNavigationTarget and FillCurrentUser search that stored list. The bound list shows
 * either every address or only those that can be started or resumed, and the persisted
 * ShowAllAddresses flag decides which. Starting an address writes its survey, sampling point and
 * address ids into the shared current user, which the interview preparation and the navigation URL
 * then read.
 */
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using TordeRia;
using Serilog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.ViewModels.DataTemplates;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Core.Model;
using TordeRia.Nfield;
using Nfield.Capi.Client.Forms.Models;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Nfield.Capi.Client.Forms.Helpers;
using Newtonsoft.Json.Linq;

namespace Nfield.Capi.Client.Forms.ViewModels.SharedContent
{
    public abstract class AddressRootListContentViewModel : BaseListViewModel
    {
        internal IEnumerable<AddressItem> _addressList;
        internal Core.ClientData.ICurrentUser _currentUser;
        internal readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
        internal readonly ISettingsManager _settingsManager;
        internal readonly IGetSurveyFunction _getSurveyFunction;

        /// <summary>
        /// Backing field for ShowAllAddresses; only the property setter writes it, so every change
        /// is also persisted and announced.
        /// </summary>
        private bool _showAllAddresses;
        internal abstract string AddressListTitle { get; }
        internal abstract (string image, string title, string secondTitle, string description, string tintColor) SetItemValues(AddressItem addressItem);

        internal ILogger Logger { get; }

        public bool ShowAllAddresses
        {
            get => _showAllAddresses;
            // The value is saved under SettingKey.ShowOnlyOpenAdresses, the same key the
            // constructor reads back. The other three notifications follow because
            // AddressObservableList, ShowHideIcon and ShowHideText depend on this flag.
            set
            {
                _showAllAddresses = value;
                _settingsManager.SetBool(SettingKey.ShowOnlyOpenAdresses, value);
                OnPropertyChanged(nameof(ShowAllAddresses));
                OnPropertyChanged(nameof(AddressObservableList));
                OnPropertyChanged(nameof(ShowHideIcon));
                OnPropertyChanged(nameof(ShowHideText));
            }
        }

        public ObservableCollection<ListItemViewCellModel> AddressObservableList
        {
            // A fresh collection is built on every read. When the flag is false, only items whose
            // main action button is enabled pass the filter, and CreateListItem enables that
            // button exactly when CanStartOrResume is true.
            get { return new ObservableCollection<ListItemViewCellModel>(ShowAllAddresses ? AllAddressObservableList : AllAddressObservableList.Where(a => a.ListItemData.MainActionButtonEnabled)); }

            // Assigning through this property replaces the full list, not the filtered view.
            internal set { AllAddressObservableList = value; }
        }

        public ObservableCollection<ListItemViewCellModel> AllAddressObservableList { get; internal set; }

        protected AddressRootListContentViewModel(ILogger logger, Core.ClientData.ICurrentUser currentUser,
            IPrepareInterviewingFunction prepareInterviewingFunction, ISettingsManager settingsManager,
            IGetSurveyFunction getSurveyFunction)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
            Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
            Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
            Ensure.ArgumentNotNull(getSurveyFunction, nameof(getSurveyFunction));

            Logger = logger.ForContext(GetType());
            _currentUser = currentUser;
            _prepareInterviewingFunction = prepareInterviewingFunction;
            _settingsManager = settingsManager;
            _getSurveyFunction = getSurveyFunction;
            // Created before ShowAllAddresses is assigned, because that setter announces
            // AddressObservableList, and its getter enumerates this collection.
            AllAddressObservableList = new ObservableCollection<ListItemViewCellModel>();
            ShowAllAddresses = _settingsManager.GetBool(SettingKey.ShowOnlyOpenAdresses);
        }

        /// <summary>
        /// Returns None when no stored address matches id.ToString() or when the match cannot be
        /// started or resumed. Otherwise it fills the current user and returns Quota or the result
        /// of preparing the interview.
        /// </summary>
        public async Task<NavigationTarjet> PrepareAndGetNavigationTarget(object id)
        {
            var address = _addressList.FirstOrDefault(a => a.AddressId == id.ToString());
            if (address?.CanStartOrResume == true)
            {
                FillCurrentUser(address);
                var hideQuotaPage = false;
                var survey = _getSurveyFunction.Execute(address.SurveyId);
                if (survey != null)
                {
                    var setting = survey.Settings.FirstOrDefault(s => s.Setting == (string)SurveySettingDefinition.HideQuotaPage);
                    if (setting != null)
                    {
                        // A value that TryParse rejects leaves hideQuotaPage false, so the quota
                        // page stays in use.
                        bool.TryParse(setting.Value, out hideQuotaPage);
                    }
                }
                // The quota page is shown only for a new quota-based interview whose survey does
                // not hide it. For example, UseQuota true, IsResume false and HideQuotaPage "true"
                // skips straight to preparation.
                if (address.UseQuota && !address.IsResume && !hideQuotaPage)
                {
                    return NavigationTarjet.Quota;
                }
                else
                {
                    return await PrepareStartOrResumeInterview(address).ConfigureAwait(false);
                }
            }

            return NavigationTarjet.None;
        }

        /// <summary>
        /// Unlike PrepareAndGetNavigationTarget, this reads HideQuotaPage from the current user's
        /// survey once and applies it to every item, not per address.
        /// </summary>
        public void ProcessGetAddressesListResult(IEnumerable<AddressItem> result, System.EventHandler clickCallback, ICommand startResumeQuotaButtonCommand, ICommand modifyAddressCommand, ICommand setResponseCodeCommand)
        {
            Logger.Debug($"ProcessGetAddressesListResult result: {result}");
            var hideQuotaPage = false;
            if (_currentUser.SurveyId != null)
            {
                var survey = _getSurveyFunction.Execute(_currentUser.SurveyId);
                if (survey != null)
                {
                    var setting = survey.Settings.FirstOrDefault(s => s.Setting == (string)SurveySettingDefinition.HideQuotaPage);
                    if (setting != null)
                    {
                        bool.TryParse(setting.Value, out hideQuotaPage);
                    }
                }
            }
            // The result is copied into a new list, and later lookups search this copy.
            _addressList = new List<AddressItem>(result);

            CreateGenericListItem(clickCallback, startResumeQuotaButtonCommand, modifyAddressCommand, setResponseCodeCommand, hideQuotaPage);
            OnPropertyChanged(nameof(AddressObservableList));

        }

        private void CreateGenericListItem(System.EventHandler clickCallback, ICommand startResumeQuotaButtonCommand, ICommand modifyAddressCommand, ICommand setResponseCodeCommand, bool hideQuotaPage)
        {
            // An empty address list produces a single informational item with an empty Id and the
            // subclass title, and no action items.
            AllAddressObservableList.Clear();
            if (!_addressList.Any())
            {
                AllAddressObservableList.Add(new ListItemViewCellModel(new Models.ListItem
                {
                    Id = string.Empty,
                    Image = ImageSource.FromFile("ic_action_info.png"),
                    Title = AddressListTitle
                }));
                return;
            }

            foreach (var addressItem in _addressList)
            {
                var currentItem = CreateListItem(addressItem, clickCallback, startResumeQuotaButtonCommand, modifyAddressCommand, setResponseCodeCommand, hideQuotaPage);
                AllAddressObservableList.Add(currentItem);
            }

            // Only the final item gets IsLastItem. The empty-list path returns before this line,
            // so Last() always has an item here.
            AllAddressObservableList.Last().IsLastItem = true;
        }

        internal ListItemViewCellModel CreateListItem(AddressItem addressItem, System.EventHandler clickCallback, ICommand startResumeQuotaButtonCommand, ICommand modifyAddressCommand, ICommand setResponseCodeCommand, bool hideQuotaPage)
        {
            var (image, title, secondTitle, description, tintColor) = SetItemValues(addressItem);

            //Contact history
            var expandableAreaItems = GetExpandableItemListFromContacts(addressItem);

            // Button text: "finished" when the address cannot start. Otherwise "resume" takes
            // priority, then "open" for a quota-based survey whose quota page is not hidden, and
            // "start" for the rest.
            var mainActionButtonText = StringResources.address_buttons_finished;
            if (addressItem.CanStartOrResume)
            {
                if (addressItem.IsResume)
                    mainActionButtonText = StringResources.address_buttons_resume;
                else if (addressItem.UseQuota && !hideQuotaPage)
                    mainActionButtonText = StringResources.address_buttons_open;
                else
                    mainActionButtonText = StringResources.address_buttons_start;
            }

            // SetItemValues' title goes into Description, its second title into
            // Description2ndLine, and its description into Subtitle, while Title shows the address
            // details.
            var addressItemViewModel = new ListItemViewCellModel(new ListItem
            {
                Id = addressItem.AddressId,
                Image = ImageSource.FromFile(image),
                Title = addressItem.Details,
                Subtitle = description,
                Description = title,
                Description2ndLine = secondTitle,
                MainActionButtonText = mainActionButtonText,
                MainActionButtonEnabled = addressItem.CanStartOrResume,
                ExpandableAreaTitle = StringResources.address_contact_history_title,
                ExpandableAreaItems = expandableAreaItems,
                ContextMenuItems = GetContextMenu(addressItem, modifyAddressCommand, setResponseCodeCommand),
                ExpandableAreaType = ExpandableType.SimpleItem,
                ImageTintColor = tintColor
            });
            addressItemViewModel.MainActionButtonTapped = startResumeQuotaButtonCommand;
            
            // Each item subscribes the same callback, so one handler receives clicks from every
            // item.
            addressItemViewModel.OnElementClickedToShow += clickCallback;
            return addressItemViewModel;
        }

        /// <summary>
        /// An unknown id yields null, which clears AddressId in the overload below.
        /// </summary>
        public void FillCurrentUser(string addressId)
        {
            var address = _addressList.FirstOrDefault(a => a.AddressId == addressId);
            FillCurrentUser(address);
        }

        public void FillCurrentUser(AddressItem address)
        {
            // Only AddressId is cleared. SurveyId and SamplingPointId keep their previous values.
            if (address == null)
            {
                _currentUser.AddressId =  null;
                return;
            }

            _currentUser.SurveyId = address.SurveyId;
            _currentUser.SamplingPointId = address.SamplingPointId;
            _currentUser.AddressId = address.AddressId;
        }

        /// <summary>
        /// Expects FillCurrentUser to have run for this address, because the navigation URL is
        /// built from the current user.
        /// </summary>
        internal async Task<NavigationTarjet> PrepareStartOrResumeInterview(AddressItem address)
        {
            // Always marked as a work-package, non-test interview with root quota level
            // "RootLevelId". Resume versus start follows address.IsResume.
            var startInterviewCommandParameters = new StartInterviewCommandParameter
            {
                HasWorkPackage = true,
                IsTest = false,
                IsInterviewingResuming = address.IsResume,
                SurveyId = address.SurveyId,
                AddressId = address.AddressId,
                SamplingPointId = address.SamplingPointId,
                QuotaLevels = "RootLevelId"
            };
            var functionResult = await _prepareInterviewingFunction.
                ExecuteAsync(startInterviewCommandParameters, _currentUser.InterviewerId).ConfigureAwait(false);
            // If preparation fails, NavigationUrl is not set and None is returned.
            if (functionResult)
            {
                // The ids added below are the parameters that WebUIViewModel.Navigated hands to
                // the navigation provider when the blank page loads.
                _currentUser.NavigationUrl = StringHelper.GetStartInterviewNavigationUrl(address.IsResume ? StartInterviewType.Resume : StartInterviewType.Start, _currentUser);
                _currentUser.NavigationUrl.Params.Add("SurveyId", address.SurveyId);
                _currentUser.NavigationUrl.Params.Add("SamplingPointId", address.SamplingPointId);
                _currentUser.NavigationUrl.Params.Add("AddressId", address.AddressId);
            }

            return functionResult ? NavigationTarjet.Interviewing : NavigationTarjet.None;
        }

        private static List<ContextMenuItem> GetContextMenu(AddressItem address, ICommand modifyAddressCommand, ICommand setResponseCodeCommand)
        {
            var contextMenuItems = new List<ContextMenuItem>();
            // Addresses that cannot start or resume get an empty menu.
            if (address.CanStartOrResume)
            {
                contextMenuItems.Add(new ContextMenuItem(
                        ContextMenuId.EditSamplingPoint,
                        address.AddressId,
                        modifyAddressCommand,
                        disabled:false));
                // Unlike the edit item, this one leaves the disabled argument at the
                // ContextMenuItem default.
                contextMenuItems.Add(new ContextMenuItem(
                        ContextMenuId.SetSamplingPointResponseCode,
                        address.AddressId,
                        setResponseCodeCommand));
            }

            return contextMenuItems;
        }

        internal static IList<ListExpandableAreaItem> GetExpandableItemListFromContacts(AddressItem addressItem)
        {
            var listItemList = new List<ListExpandableAreaItem>();
            // A null address, null contacts or an empty contact list all produce an empty list.
            if (addressItem?.Contacts != null && addressItem.Contacts.Any())
            {
                // Newest contact first. Each contact adds two rows, its response code and then its
                // local start time in the current culture, so three contacts give six rows.
                foreach (var contact in addressItem.Contacts.OrderByDescending(c => c.StartContactDate))
                {
                    listItemList.Add(new ListExpandableAreaItem { MainDescription = contact.DisplayedResponseCode});
                    listItemList.Add(new ListExpandableAreaItem { MainDescription = contact.StartContactDate.ToLocalTime().ToString(CultureInfo.CurrentCulture) });
                }
            }

            return listItemList;
        }
    }
}
