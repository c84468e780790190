/*
 * Shows the interviewer's schedule as a list of addresses that have appointments. The constructor
 * checks every dependency, makes the view model the binding context, then builds a shared address
 * list content view around that same view model. The order matters: the view model must exist
 * before the content view receives it, and the content view's base commands are set up before the
 * appearing command that fills it. Each time the page appears, the appointments are fetched again
 * and passed to the content view.
 */
using System.Windows.Input;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.Address;
using Nfield.Capi.Client.Maui.Views.SharedContent;
using TordeRia;
using ILogger = Serilog.ILogger;

namespace Nfield.Capi.Client.Maui.Views.Root;

public partial class RootScheduleListPage
{
    private readonly ILogger _logger;
    private readonly IPrepareInterviewingFunction _prepareInterviewingFunction;
    private readonly ICurrentUser _currentUser;
    private readonly IGetAppointmentsFunction _getAppointmentsFunction;
    private readonly ICommandFactory _commandFactory;
    private readonly IGetSurveyFunction _getSurveyFunction;

    private readonly IDialogs _dialogs;
    private readonly ISettingsManager _settingsManager;
    
    /// <summary>
    /// Stays null until SetUpBindingContext runs, and is never replaced after that. The content
    /// view is given this same instance.
    /// </summary>
    internal RootScheduleListViewModel ViewModel;

    internal readonly AddressRootListContentView _addressRootListContentView;
    
    internal ICommand AppearingCommand { get; set; }

    /// <summary>
    /// This and the next two commands are read from the content view on every access, so the page
    /// exposes whatever commands SetUpBaseCommands gave it.
    /// </summary>
    public ICommand StartResumeQuotaButtonCommand => _addressRootListContentView.StartResumeQuotaButtonCommand;
    
    public ICommand ModifyAddressCommand => _addressRootListContentView.ModifyAddressCommand;
    
    public ICommand SetResponseCodeCommand => _addressRootListContentView.SetResponseCodeCommand;

    public RootScheduleListPage(ILogger logger,ICommandFactory commandFactory, IGetAppointmentsFunction getAppointmentsFunction,
        IPrepareInterviewingFunction prepareInterviewingFunction, ISettingsManager settingsManager,
        IDialogs dialogs, ICurrentUser currentUser, IGetSurveyFunction getSurveyFunction, IMainNavigationPage mainNavigationPage)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        Ensure.ArgumentNotNull(prepareInterviewingFunction, nameof(prepareInterviewingFunction));
        Ensure.ArgumentNotNull(getAppointmentsFunction, nameof(getAppointmentsFunction));
        Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
        Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
        Ensure.ArgumentNotNull(getSurveyFunction, nameof(getSurveyFunction));
        Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
        Ensure.ArgumentNotNull(mainNavigationPage, nameof(mainNavigationPage));

        // Tags this page's log entries with its runtime type.
        _logger = logger.ForContext(GetType());
        _prepareInterviewingFunction = prepareInterviewingFunction;
        _currentUser = currentUser;
        _getAppointmentsFunction = getAppointmentsFunction;
        _commandFactory = commandFactory;
        _getSurveyFunction = getSurveyFunction;
        _dialogs = dialogs;
        _settingsManager = settingsManager;
        
        InitializeComponent();
        SetUpBindingContext();
        
        // ViewModel is set by the call just above, so the content view gets a non-null view model.
        // The page's Dispatcher is passed to it as well.
        _addressRootListContentView = new AddressRootListContentView(_logger, mainNavigationPage, commandFactory, settingsManager, Dispatcher, currentUser, dialogs, ViewModel);
        // The rows built on appearing use these base commands, so they are set up before the
        // appearing command is created.
        _addressRootListContentView.SetUpBaseCommands();
        SetUpCommands();
    }

    protected override void OnAppearing()
    {
        // Runs on every appearance, so returning to the page reloads the appointment list.
        AppearingCommand.Execute(null);
    }
    
    internal void SetUpBindingContext()
    {
        // The guard keeps the first view model and its binding context if this is called again.
        if (ViewModel == null)
        {
            BindingContext= ViewModel = new RootScheduleListViewModel(_logger, _currentUser, _prepareInterviewingFunction, _settingsManager, _dialogs,_commandFactory, _getSurveyFunction);
            ViewModel.HasShadow = true;
        }
    }

    /// <summary>
    /// The addresses with appointments are read off the page's thread and handed to the shared
    /// list content, which builds the rows with the commands of SetUpBaseCommands.
    /// </summary>
    internal void SetUpCommands()
    {
        // The generic argument ties the address items returned by the appointments function to the
        // parameter of the content view's address action.
        AppearingCommand = _commandFactory.Create<IEnumerable<AddressItem>>(ViewModel, nameof(AppearingCommand), _getAppointmentsFunction.Execute, _addressRootListContentView.OnGetAddressesAction, true, Dispatcher);
    }
}
