/*
 * Shows the interviewer's appointment schedule as a bindable list of ListItem rows.
 * AppearingCommand sends GetAppointmentListCommand through the command processor. Its callback,
 * OnGetAddressListCommand, refills ScheduleList and caches the appointments in _appointmentList.
 * Both row buttons later look up that cache by the row Id, which is the AddressId. The dark button
 * opens the web address-details screen, handing the target over through
 * CurrentUser.Current.NavigationUrl. The light button lets the user pick a response code and
 * stores a contact built from it. Each command checks CheckBusy first, and IsLoading/IsBusy are
 * cleared in the callback or on failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeRia;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.CommandParameters;
using Nfield.Capi.Client.Core.Commands;
using Nfield.Capi.Client.Core.Localization;
using Nfield.Capi.Client.Core.Model;
using Nfield.Capi.Client.Core.Repositories;
using Nfield.Capi.Client.Forms.Models;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.Views;
using Nfield.Capi.Client.Forms.Views.DataTemplates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Serilog;

namespace Nfield.Capi.Client.Forms.ViewModels.Root
{
    public class RootScheduleListViewModel : BaseViewModel
    {
        internal SignInCommandParameter _signInParam;
        internal bool _isLoading;
        /// <summary>
        /// Stays null until the first Ok result arrives; every handler that looks up an appointment
        /// by address id reads from it.
        /// </summary>
        internal IEnumerable<AppointmentViewModel> _appointmentList;
        private readonly ILogger _logger;
        private readonly ICommandFactory _commandFactory;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IMainNavigationPage _navigationPage;
        private readonly ISurveyResponseCodesRepository _surveysResponseCodesRepository;
        private readonly IContactsRepository _contactsRepository;
        private readonly ISurveyLocationCapture _surveyLocationCapture;
        private readonly IAddressesRepository _addressesRepository;
        internal ObservableCollection<ListItem> _scheduleList;

        public ICommand AppearingCommand { get; }

        public ICommand AppoinmentMainButtonCommand { get; }

        public ICommand AppoinmentResponsesButtonCommand { get; }

        public ObservableCollection<ListItem> ScheduleList
        {
            get { return _scheduleList; }
            internal set { _scheduleList = value; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            // Raises the change notification by name so bound loading indicators update.
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public RootScheduleListViewModel(ILogger logger, IMainNavigationPage navigationPage, ICommandFactory commandFactory, ICommandProcessor commandProcessor, ISurveyResponseCodesRepository surveysResponseCodesRepository, IContactsRepository contactsRepository, ISurveyLocationCapture surveyLocationCapture, IAddressesRepository addressesRepository)
        {
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(commandProcessor, "commandProcessor");
            Ensure.ArgumentNotNull(navigationPage, "navigationPage");
            Ensure.ArgumentNotNull(surveysResponseCodesRepository, "surveysResponseCodesRepository");
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(contactsRepository, "contactsRepository");
            Ensure.ArgumentNotNull(surveyLocationCapture, "surveyLocationCapture");
            Ensure.ArgumentNotNull(addressesRepository, "addressesRepository");

            _logger = logger;
            _navigationPage = navigationPage;
            _commandFactory = commandFactory;
            _commandProcessor = commandProcessor;
            _surveysResponseCodesRepository = surveysResponseCodesRepository;
            _contactsRepository = contactsRepository;
            _surveyLocationCapture = surveyLocationCapture;
            _addressesRepository = addressesRepository;

            Title = StringResources.root_schedule_list_title;

            AppearingCommand = _commandFactory.Create(nameof(AppearingCommand), async e =>
            {
                // On the success path IsBusy is not cleared here but in OnGetAddressListCommand's
                // finally block.
                if (CheckBusy()) return;
                try
                {
                    IsLoading = true;

                    // The list arrives through the OnGetAddressListCommand callback. The catch
                    // below resets the flags only when the call itself throws.
                    await _commandProcessor.ProcessCommandAsync(typeof(GetAppointmentListCommand), null, OnGetAddressListCommand, CancellationToken.None);

                    _logger.Debug($"Running AppearingCommand params: {e}");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "AppearingCommand - Error: " + ex.Message);

                    IsLoading = false;
                    IsBusy = false;
                }
            });

            AppoinmentMainButtonCommand = _commandFactory.Create(nameof(AppoinmentMainButtonCommand), async id =>
            {
                if (CheckBusy()) return;

                _logger.Debug($"Running StartInterview Button params: {id}");

                // The parameter is the row Id set in CreateScheduleListItem, that is, the
                // appointment's AddressId.
                await OpenAddressDetail(id?.ToString());

                IsBusy = false;
            });

            AppoinmentResponsesButtonCommand = _commandFactory.Create(nameof(AppoinmentResponsesButtonCommand), id =>
            {
                if (CheckBusy()) return;

                _logger.Debug($"Running LightButtonCommand params: {id}");

                // ResponseCodeClicked is async void, so IsBusy is cleared as soon as the action
                // sheet is awaited, not after a code is chosen.
                ResponseCodeClicked(_contactsRepository, id);

                IsBusy = false;
            });

            // OnGetAddressListCommand clears and refills this same instance rather than replacing
            // it, so bindings keep tracking one collection.
            _scheduleList = new ObservableCollection<ListItem> { };
        }

        /// <summary>
        /// Prefills a multiline input with the appointment's current address text and passes the
        /// submitted text to UpdateAddress.
        /// </summary>
        private async void EditAddressDetails(string id)
        {
            var appointment = _appointmentList.FirstOrDefault(a => a.AddressId == id?.ToString());

            await MultilineInput.ShowMultilineInputAsync(_navigationPage, StringResources.root_schedule_appoinment_set_address, appointment.AddressDetails, null, null,
                s => { UpdateAddress(appointment, s); });
        }

        /// <summary>
        /// Null or empty text is ignored. The address is updated only if the repository finds it by
        /// address, sampling point and survey id. Afterwards the matching row title is changed so
        /// the list shows the new text without reloading.
        /// </summary>
        private void UpdateAddress(AppointmentViewModel appointment, string newAddressDetails)
        {
            if (string.IsNullOrEmpty(newAddressDetails)) return;

            Address existingAddress = _addressesRepository.GetAddress(appointment.AddressId, appointment.SamplingPointId, appointment.SurveyId);
            if (existingAddress != null)
            {
                existingAddress.Details = newAddressDetails;
                _addressesRepository.UpdateAddress(existingAddress);
                ScheduleList.FirstOrDefault(il => il.Id == appointment.AddressId).Title = newAddressDetails;
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name. Only selectable codes are offered,
        /// listed by description. The chosen description is mapped back to the first code with that
        /// text, so with duplicate descriptions the first code wins. Cancel or dismissal matches no
        /// code, so nothing is stored.
        /// </summary>
        private async void ResponseCodeClicked(IContactsRepository _contactsRepository, object id)
        {
            var appoinment = _appointmentList.FirstOrDefault(a => a.AddressId == id?.ToString());

            var responseCodes = _surveysResponseCodesRepository.GetResponseCodesForSurvey(appoinment.SurveyId);
            var responseCodesStrings = responseCodes?.Where(rc => rc != null && rc.IsSelectable == true)?.Select(rc => rc.Description);

            // When there are no codes, an empty button array is passed instead of null.
            var responseAnswer = await _navigationPage.DisplayActionSheet(StringResources.root_schedule_select_response_code, null, StringResources.root_schedule_cancel_response_code, responseCodesStrings?.ToArray() ?? new string[0]);
            var selected = responseAnswer;

            var responseCodeModel = responseCodes?.FirstOrDefault(rc => rc?.Description == selected);

            if (responseCodeModel != null)
            {
                // Contact and interview start and end are all stamped with the current time, each
                // from its own DateTime.Now call. The start location is whatever
                // StopLocationCapture returns for the appointment's survey.
                var contact = new Contact
                {
                    EndContactDate = DateTime.Now,
                    EndInterviewDate = DateTime.Now,
                    StartContactDate = DateTime.Now,
                    StartInterviewDate = DateTime.Now,
                    LocalEndInterviewDate = DateTime.Now.ToString(),
                    LocalEndContactDate = DateTime.Now.ToString(),
                    LocalStartContactDate = DateTime.Now.ToString(),
                    LocalStartInterviewDate = DateTime.Now.ToString(),
                    StartContactLocation = _surveyLocationCapture.StopLocationCapture(appoinment.SurveyId),
                    ResponseCode = responseCodeModel.ResponseCode,
                    AddressId = appoinment.AddressId
                };
                // IsDefinite is compared with true, so both false and null give a non-final
                // contact.
                contact.IsFinal = responseCodeModel.IsDefinite == true;
                contact.SurveyId = appoinment.SurveyId;
                contact.InterviewerId = CurrentUser.Current.InterviewerId;
                contact.SamplingPointId = appoinment.SamplingPointId;

                _contactsRepository.StoreContact(contact, true);
            }
        }

        /// <summary>
        /// Resumption is flagged only when LastContactDate is neither null nor DateTime.MinValue.
        /// For example, an appointment never contacted has MinValue and starts a fresh interview.
        /// The parameters go to the processor as JSON, and the callback opens the WebUI page.
        /// </summary>
        private void StartOrResumeInterview(string id)
        {
            AppointmentViewModel appointment = _appointmentList.FirstOrDefault(a => a.AddressId == id);

            StartInterviewCommandParameter parameters = new StartInterviewCommandParameter
            {
                AddressId = id,
                IsTest = false,
                SamplingPointId = appointment.SamplingPointId,
                SurveyId = appointment.SurveyId,
                IsInterviewingResuming = appointment?.LastContactDate != null && appointment?.LastContactDate != DateTime.MinValue
            };

            _commandProcessor.ProcessCommandAsync(typeof(StartInterviewCommand), JsonConvert.SerializeObject(parameters), OnStartInterviewCommand);
        }

        /// <summary>
        /// Builds the address-details URL for the appointment's survey type with survey, sampling
        /// point and address ids as parameters. It stores the URL on CurrentUser.Current before
        /// navigating, so the WebUI page is opened only after its target is set.
        /// </summary>
        private async Task OpenAddressDetail(string id)
        {
            AppointmentViewModel appointment = _appointmentList.FirstOrDefault(a => a.AddressId == id);

            NavigationUrl navigationUrl = new NavigationUrl
            {
                NavigationFromNative = true,
                Url = ScreensUrls.BuildUrl(ScreensUrls.AddressDetailsPage, appointment.SurveyType.ToString()),
                Params = new JObject()
            };

            navigationUrl.Params.Add("SurveyId", appointment.SurveyId);
            navigationUrl.Params.Add("SamplingPointId", appointment.SamplingPointId);
            navigationUrl.Params.Add("AddressId", id);

            CurrentUser.Current.NavigationUrl = navigationUrl;

            await RootPage.NavigateTo(NavigationItemId.WebUI);
        }

        private void OnStartInterviewCommand(CommandResult a)
        {
            RootPage.NavigateTo(NavigationItemId.WebUI);
        }

        /// <summary>
        /// Only a result with Ok status replaces the list and cache. Unauthorized only records the
        /// status message for the debug log, and any other status leaves the list as it was. Any
        /// exception is logged, and the finally block clears IsLoading and IsBusy in every case.
        /// </summary>
        internal void OnGetAddressListCommand(CommandResult result)
        {
            _logger.Debug($"OnGetAddressListCommand result: {result}");

            string message = string.Empty;

            try
            {
                var getAppointmentListResult = result as CommandResult<IEnumerable<AppointmentViewModel>>;

                switch (getAppointmentListResult.Status.StatusCode)
                {
                    case CommandStatusCode.Ok:
                        message = getAppointmentListResult.Status.Message;

                        ScheduleList.Clear();

                        _appointmentList = getAppointmentListResult.Data;

                        // One row per appointment, in the order the command returned them.
                        foreach (AppointmentViewModel appointmentViewModel in _appointmentList)
                        {
                            ScheduleList.Add(CreateScheduleListItem(appointmentViewModel));
                        }

                        break;
                    case CommandStatusCode.Unauthorized:
                        message = result.Status.Message;
                        break;
                }

                _logger.Debug("ProcessGetSurveyListResult Message: " + message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "ProcessGetSurveyListResult - Error: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Appointment times are shown in device local time, with date and time formats from the
        /// current culture. For example, an appointment from 09:00 to 10:30 local time gets the
        /// subtitle "&lt;short date&gt; 09:00 - 10:30". Both buttons are wired to the shared
        /// commands, and the row Id tells them which appointment was pressed.
        /// </summary>
        private ListItem CreateScheduleListItem(AppointmentViewModel appointmentViewModel)
        {
            var date = appointmentViewModel.AppointmentDate.ToLocalTime().ToShortDateString();
            var startTime = appointmentViewModel.AppointmentDate.ToLocalTime().ToShortTimeString();
            var endTime = appointmentViewModel.AppointmentEndDate.ToLocalTime().ToShortTimeString();

            return new ListItem
            {
                Image = ImageSource.FromFile("ic_action_calendar_today.png"),
                Id = appointmentViewModel.AddressId,
                Title = appointmentViewModel.AddressDetails,
                Subtitle = $"{date} {startTime} - {endTime}",
                Description = appointmentViewModel.SurveyName,
                Description2ndLine = appointmentViewModel.SamplingPointName,
                DarkButtonText = StringResources.root_survey_buttons_open,
                OnDarkButtonClicked = AppoinmentMainButtonCommand,
                OnLightButtonClicked = AppoinmentResponsesButtonCommand,
                ExpandableTitle = StringResources.root_schedule_last_contact_title,
                ExpandableText = appointmentViewModel.LastContactDate.ToString()
            };
        }
    }
}
