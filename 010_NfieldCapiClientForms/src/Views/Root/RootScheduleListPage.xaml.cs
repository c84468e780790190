/*
 * Drives the root schedule list page. The constructor checks and stores the injected services.
 * Each time the page appears, it builds a view model from those services, binds it and hands it to
 * the embedded address list content. It then sets up commands and, after a 200 ms delay on a
 * background task, runs AppearingCommand. When the page disappears, the embedded content is
 * notified and the view model is dropped, so each later appearance gets a new view model.
 */
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Forms.Converters;
using Nfield.Capi.Client.Forms.Navigation;
using Nfield.Capi.Client.Forms.Resources;
using Nfield.Capi.Client.Forms.ViewModels;
using Nfield.Capi.Client.Forms.ViewModels.Address;
using TordeRia;
using Serilog;
using Nfield.Capi.Client.Core.Shared.Domain;
using TordeRia.Utilities.Extensions;
using System.Threading.Tasks;
using System;
using Nfield.Capi.Client.Forms.Translation;
using Nfield.Capi.Client.Forms.Extensions;
using Nfield.Capi.Client.Forms.Views.Rows;
using Nfield.Capi.Client.Forms.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Tasks = System.Threading.Tasks;

namespace Nfield.Capi.Client.Forms.Views.Root
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootScheduleListPage : ContentPage
    {
        #region Members
        /// <summary>
        /// Also serves as the page's BindingContext; it is null before the first appearance and
        /// after each disappearance.
        /// </summary>
        internal RootScheduleListViewModel ViewModel;

        private readonly ILogger _logger;
        private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
        private readonly ICurrentUser _currentUser;
        private readonly IGetAppointmentsFunction _getAppointmentsFunction;
        private readonly ICommandFactory _commandFactory;
        private readonly ISettingsManager _settingsManager;
        private readonly IGetSurveyFunction _getSurveyFunction;
        /// <summary>
        /// Executed once per appearance, with a null parameter, from the delayed task started in
        /// OnAppearing.
        /// </summary>
        internal System.Windows.Input.ICommand AppearingCommand { get; set; }

        #endregion

        #region Constructors

        public RootScheduleListPage(ILogger logger, ICommandFactory commandFactory, IGetAppointmentsFunction getAppointmentsFunction, IPrepareInterviewingFunction prepareInterviewingFunction, ISettingsManager settingsManager, ICurrentUser currentUser, IGetSurveyFunction getSurveyFunction)
        {
            // Every dependency is checked before any of them is stored.
            Ensure.ArgumentNotNull(logger, "logger");
            Ensure.ArgumentNotNull(commandFactory, "commandFactory");
            Ensure.ArgumentNotNull(prepareInterviewingFunction, "prepareInterviewingFunction");
            Ensure.ArgumentNotNull(getAppointmentsFunction, "getAppointmentsFunction");
            Ensure.ArgumentNotNull(settingsManager, "settingsManager");
            Ensure.ArgumentNotNull(currentUser, "currentUser");
            Ensure.ArgumentNotNull(getSurveyFunction, "getSurveyFunction");

            // Log entries from this page carry its runtime type as their source context.
            _logger = logger.ForContext(GetType());
            _prepareInterviewingFunction = prepareInterviewingFunction;
            _currentUser = currentUser;
            _getAppointmentsFunction = getAppointmentsFunction;
            _settingsManager = settingsManager;
            _commandFactory = commandFactory;
            _getSurveyFunction = getSurveyFunction;

            InitializeComponent();
        }
        #endregion

        protected override void OnAppearing()
        {
            // Must run first, because it creates ViewModel when it is null and the next line
            // passes that instance to the embedded content.
            SetUpBindingContext();
            AddressRootListContent.OnParentAppearing(ViewModel);
            SetUpCommands();
            // Task.Run has no synchronization context, so even with ConfigureAwait(true) the
            // command runs on a thread-pool thread about 200 ms after appearing, not on the UI
            // thread.
            Tasks::Task.Run(async () =>
            {
                await Tasks::Task.Delay(200).ConfigureAwait(true);
                AppearingCommand.Execute(null);
            });
        }

        protected override void OnDisappearing()
        {
            AddressRootListContent.OnParentDisappearing();
            // Clearing both makes the next OnAppearing build a fresh view model through
            // SetUpBindingContext instead of reusing this one.
            BindingContext = ViewModel = null;
        }

        internal void SetUpBindingContext()
        {
            // An existing view model is kept, so calling this again while one is set does not
            // replace the binding.
            if (ViewModel == null)
            {
                BindingContext = ViewModel = new RootScheduleListViewModel(_logger, _currentUser, _prepareInterviewingFunction, _settingsManager, _getSurveyFunction);
                ViewModel.HasShadow = true;
            }
        }
    }
}
