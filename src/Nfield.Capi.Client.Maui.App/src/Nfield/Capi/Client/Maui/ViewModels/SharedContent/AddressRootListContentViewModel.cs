/*
 * Builds the address list shown to the interviewer and turns a tap on an address into a navigation
 * decision. A derived class supplies the empty-list title and the per-address icon, texts and tint
 * through SetItemValues. ProcessGetAddressesListResult stores the addresses and rebuilds
 * AllAddressObservableList from them. PrepareAndGetNavigationTarget then looks up the tapped
 * address in that same stored list and chooses among the quota page, the interview and no
 * navigation. On success, PrepareStartOrResumeInterview leaves a NavigationUrl on the shared
 * current user, and WebUIViewModel.Navigated later picks that URL up.
 */
using TordeRia;
using TordeRia.Nfield;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.Helpers;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Serilog;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using Nfield.Capi.Client.Maui.App.Resources;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Layouts;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Maui.ViewModels.ListItems;
using Nfield.Capi.Client.Maui.App.Views.DataTemplates;

namespace Nfield.Capi.Client.Maui.ViewModels.SharedContent
{
	public abstract class AddressRootListContentViewModel : BaseListViewModel
	{
		/// <summary>
		/// Backing field for ShowAllAddresses; kept in step with the ShowAllAddresses entry in the
		/// settings manager.
		/// </summary>
		private bool _showAllAddresses;
		/// <summary>
		/// Set by ProcessGetAddressesListResult. Every lookup by address id reads this list, so
		/// those lookups need a prior call to that method.
		/// </summary>
		internal IEnumerable<AddressItem> _addressList;
		/// <summary>
		/// Shared with other view models: the survey, sampling point and address ids and
		/// NavigationUrl written here are read back by WebUIViewModel.
		/// </summary>
		internal ICurrentUser _currentUser;
		internal readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
		internal readonly ISettingsManager _settingsManager;
		internal readonly IGetSurveyFunction _getSurveyFunction;
		internal readonly ICommandFactory _commandFactory;
		internal readonly IDialogs _dialogs;

		internal abstract string AddressListTitle { get; }
		internal abstract (string icon, string title, string subtitle, string description, string description2Line) SetItemValues(AddressItem addressItem);

		internal ILogger Logger { get; }

		public bool ShowAllAddresses
		{
			get => _showAllAddresses;
			// Each assignment, including the one in the constructor, writes the value back to
			// settings and raises change notifications, so that the filtered list and the
			// show/hide icon and text are re-read.
			set
			{
				_showAllAddresses = value;
				_settingsManager.SetBool(SettingKey.ShowAllAddresses, value);
				OnPropertyChanged(nameof(ShowAllAddresses));
				OnPropertyChanged(nameof(AddressObservableList));
				OnPropertyChanged("ShowHideIcon");
				OnPropertyChanged("ShowHideText");
			}
		}

		public ObservableCollection<ListItemViewCellModel> AddressObservableList
		{
			// Builds a new collection on every read instead of caching one. When ShowAllAddresses
			// is false, only rows whose main button is enabled are kept, and that button is
			// enabled only for addresses that can be started or resumed.
			get => new ObservableCollectionListItemViewCellModel(ShowAllAddresses ?
				AllAddressObservableList :
				AllAddressObservableList.Where(a => a.ListItemData.MainActionButtonEnabled));
			internal set => AllAddressObservableList = value;
		}

		public ObservableCollection<ListItemViewCellModel> AllAddressObservableList { get; internal set; }

		protected AddressRootListContentViewModel(
			ILogger logger,
			ICurrentUser currentUser,
			IPrepareInterviewingFunction prepareInterviewingFunction,
			ISettingsManager settingsManager,
			IDialogs dialogs,
			ICommandFactory commandFactory,
			IGetSurveyFunction getSurveyFunction)
		{
			Ensure.ArgumentNotNull(logger, nameof(logger));
			Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
			Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
			Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
			Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
			Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
			Ensure.ArgumentNotNull(getSurveyFunction, nameof(getSurveyFunction));

			Logger = logger.ForContext(GetType());
			_currentUser = currentUser;
			_prepareInterviewingFunction = prepareInterviewingFunction;
			_settingsManager = settingsManager;
			_getSurveyFunction = getSurveyFunction;
			_dialogs = dialogs;
			_commandFactory = commandFactory;
			AllAddressObservableList = new ObservableCollection<ListItemViewCellModel>();
			// Restores the saved filter choice. This must come after AllAddressObservableList is
			// created, because the setter raises a notification for AddressObservableList, which
			// reads that list.
			ShowAllAddresses = _settingsManager.GetBool(SettingKey.ShowAllAddresses);
		}

		public async Task<NavigationTarjet> PrepareAndGetNavigationTarget(object id)
		{
			// The id arrives as an object and is compared by its string form against AddressId. An
			// id that is not found gives None.
			var address = _addressList.FirstOrDefault(a => a.AddressId == id.ToString());

			if (address?.CanStartOrResume == true)
			{
				FillCurrentUser(address);
				// Example: an address with UseQuota true and IsResume false, in a survey without a
				// HideQuotaPage setting, returns Quota. The same address with IsResume true skips
				// the quota page and goes straight to the interview.
				bool navigateToQuotaPage = address.UseQuota && MustShowQuotaPage(address.SurveyId);
				if (address.IsResume == false && navigateToQuotaPage)
				{
					return NavigationTarjet.Quota;
				}
				return await PrepareStartOrResumeInterview(address).ConfigureAwait(false);
			}

			return NavigationTarjet.None;
		}

		/// <summary>
		/// Returns true unless the survey has a HideQuotaPage setting whose value parses as true. A
		/// null survey id, an unknown survey, a missing setting or an unparsable value all give
		/// true, because a failed TryParse leaves mustHideQuotaPage false.
		/// </summary>
		private bool MustShowQuotaPage(string surveyId)
		{
			bool mustHideQuotaPage = false;

			if (surveyId != null)
			{
				SurveyItem surveyItem = _getSurveyFunction.Execute(surveyId);

				if (surveyItem != null)
				{
					var hideQuotaPageSetting = surveyItem.Settings.FirstOrDefault(s => s.Setting == SurveySettingDefinition.HideQuotaPage);
					if (hideQuotaPageSetting != null)
					{
						bool.TryParse(hideQuotaPageSetting.Value, out mustHideQuotaPage);
					}
				}
			}

			return !mustHideQuotaPage;
		}

		public void ProcessGetAddressesListResult(IEnumerable<AddressItem> result, EventHandler clickCallback, ICommand startResumeQuotaButtonCommand, ICommand modifyAddressCommand, ICommand setResponseCodeCommand, ICommand showContactHistoryCommand)
		{
			Logger.Debug($"ProcessGetAddressesListResult result: {result}");
			_addressList = new List<AddressItem>(result);
			CreateGenericListItem(clickCallback, startResumeQuotaButtonCommand, modifyAddressCommand, setResponseCodeCommand, showContactHistoryCommand);
			OnPropertyChanged(nameof(AddressObservableList));
		}

		private void CreateGenericListItem(EventHandler clickCallback, ICommand startResumeQuotaButtonCommand, ICommand modifyAddressCommand, ICommand setResponseCodeCommand, ICommand showContactHistoryCommand)
		{
			AllAddressObservableList.Clear();
			// An empty result still gets one row, an info row with an empty Id and the derived
			// class's title, so the list never appears blank.
			if (!_addressList.Any())
			{
				AllAddressObservableList.Add(new ListItemViewCellModel(new ListItem
				{
					Id = string.Empty,
					Image = ImageSource.FromFile("ic_action_info.png"),
					Title = AddressListTitle
				}));
			}
			else
			{
				foreach (var item in _addressList)
				{
					AllAddressObservableList.Add(CreateListItem(item, clickCallback, startResumeQuotaButtonCommand, modifyAddressCommand, setResponseCodeCommand, showContactHistoryCommand));
				}
				// Only the final row is flagged. This branch runs only when the list is non-empty,
				// so Last() has an element.
				AllAddressObservableList.Last().IsLastItem = true;
			}
		}

		internal ListItemViewCellModel CreateListItem(AddressItem addressItem,
			EventHandler clickCallback,
			ICommand startResumeQuotaButtonCommand,
			ICommand modifyAddressCommand,
			ICommand setResponseCodeCommand,
			ICommand showContactHistoryCommand)
		{
			var (icon, description, description2ndLine, subtitle, imageTintColor) = SetItemValues(addressItem);
			var actionButtonText = StringResources.address_buttons_finished;

			// The button text follows the same rules as PrepareAndGetNavigationTarget: Finished
			// when the address cannot be started or resumed, Resume for a resumable address, Open
			// when the quota page will be shown, and Start otherwise.
			if (addressItem.CanStartOrResume)
			{
				if (addressItem.IsResume)
				{
					actionButtonText = StringResources.address_buttons_resume;
				}
				else if (addressItem.UseQuota && MustShowQuotaPage(addressItem.SurveyId))
				{
					actionButtonText = StringResources.address_buttons_open;
				}
				else
				{
					actionButtonText = StringResources.address_buttons_start;
				}
			}

			var listItem = new ListItemViewCellModel(new ListItem
			{
				Id = addressItem.AddressId,
				Image = ImageSource.FromFile(icon),
				Title = addressItem.Details,
				Subtitle = subtitle,
				Description = description,
				Description2ndLine = description2ndLine,
				MainActionButtonText = actionButtonText,
				MainActionButtonEnabled = addressItem.CanStartOrResume,
				ContextMenuItems = GetContextMenu(addressItem, modifyAddressCommand, setResponseCodeCommand, showContactHistoryCommand),
				ImageTintColor = imageTintColor
			})
			{
				MainActionButtonTapped = startResumeQuotaButtonCommand
			};

			listItem.OnElementClickedToShow += clickCallback;

			return listItem;
		}

		public void FillCurrentUser(string addressId)
		{
			var address = _addressList.FirstOrDefault(a => a.AddressId == addressId);
			FillCurrentUser(address);
		}

		/// <summary>
		/// A null address clears only AddressId. SurveyId and SamplingPointId keep their earlier
		/// values.
		/// </summary>
		public void FillCurrentUser(AddressItem address)
		{
			if (address == null)
			{
				_currentUser.AddressId = null;
			}
			else
			{
				_currentUser.SurveyId = address.SurveyId;
				_currentUser.SamplingPointId = address.SamplingPointId;
				_currentUser.AddressId = address.AddressId;
			}
		}

		internal async Task<NavigationTarjet> PrepareStartOrResumeInterview(AddressItem address)
		{
			// Every start or resume from this list is a real, non-test interview with a work
			// package, using the fixed quota level value shown.
			var parameters = new StartInterviewCommandParameter
			{
				HasWorkPackage = true,
				IsTest = false,
				IsInterviewingResuming = address.IsResume,
				SurveyId = address.SurveyId,
				AddressId = address.AddressId,
				SamplingPointId = address.SamplingPointId,
				QuotaLevels = "RootLevelId"
			};

			// The navigation URL is set and Interviewing returned only when preparation succeeds.
			if (await _prepareInterviewingFunction.ExecuteAsync(parameters, _currentUser.InterviewerId).ConfigureAwait(false))
			{
				// The URL and its SurveyId, SamplingPointId and AddressId parameters are consumed
				// when the web view next lands on the blank page. See WebUIViewModel.Navigated.
				_currentUser.NavigationUrl =
					StringHelper.GetStartInterviewNavigationUrl(address.IsResume ? StartInterviewType.Resume : StartInterviewType.Start, _currentUser);

				_currentUser.NavigationUrl.Params.Add("SurveyId", address.SurveyId);
				_currentUser.NavigationUrl.Params.Add("SamplingPointId", address.SamplingPointId);
				_currentUser.NavigationUrl.Params.Add("AddressId", address.AddressId);
				return NavigationTarjet.Interviewing;
			}

			return NavigationTarjet.None;
		}

		private static List<ContextMenuItem> GetContextMenu(AddressItem address, ICommand modifyAddressCommand, ICommand setResponseCodeCommand, ICommand showContactHistory)
		{
			var menu = new List<ContextMenuItem>();
			// Editing and setting a response code are offered only for addresses that can still be
			// started or resumed. Contact history is always offered.
			if (address.CanStartOrResume)
			{
				menu.Add(new(ContextMenuId.EditSamplingPoint, address.AddressId, modifyAddressCommand, false));
				menu.Add(new(ContextMenuId.SetSamplingPointResponseCode, address.AddressId, setResponseCodeCommand));
			}

			menu.Add(new(ContextMenuId.ShowContactHistory, address.AddressId, showContactHistory));

			return menu;
		}

		public string GetContactHistory(string addressId)
		{
			var address = _addressList.FirstOrDefault(a => a.AddressId == addressId);
			var stringBuilder = new StringBuilder();

			if (address?.Contacts != null && address.Contacts.Any())
			{
				// Produces one line per contact, newest first, with the start date converted to
				// local time and formatted in the current culture, then a tab and the displayed
				// response code. An unknown address or an address without contacts gives an empty
				// string.
				foreach (var contact in address.Contacts.OrderByDescending(c => c.StartContactDate))
				{
					stringBuilder.AppendLine($"{contact.StartContactDate.ToLocalTime().ToString(CultureInfo.CurrentCulture)} \t {contact.DisplayedResponseCode}");
				}
			}

			var result = stringBuilder.ToString();
			return result;
		}

	}
}
