/*
 * Builds the four row commands for the address list and routes what they produce. Each command
 * first looks up the row's cell in the view model's observable list and refreshes its menu, then
 * pushes a page or shows a dialog; start/resume instead asks the view model for a navigation
 * target that OnPrepareStartResume acts on. SetUpBaseCommands must run before
 * OnGetAddressesAction, which hands the command properties to the view model; until then they are
 * null. After a result is processed, the current user's address is located by position when the
 * scroll setting is on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Nfield.Capi.Client.Maui.ViewModels;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Nfield.Capi.Client.Maui.ViewModels.SharedContent;
using Serilog;
using System.Windows.Input;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.FormsInterfaces;
using Nfield.Capi.Client.Core.ClientData;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System.Linq;

namespace Nfield.Capi.Client.Maui.Views.SharedContent;

public class AddressRootListContentView
{
    Serilog.ILogger _logger;
    IMainNavigationPage _navigationPage;
    ICommandFactory _commandFactory;
    ICurrentUser _currentUser;
    ISettingsManager _settingsManager;
    IDispatcher _dispatcher;
    Nfield.Capi.Client.Maui.UI.IDialogs _dialogs;
    internal AddressRootListContentViewModel _viewModel;
    /// <summary>
    /// Setters are internal; SetUpBaseCommands assigns all four and replaces earlier instances if
    /// it is called again.
    /// </summary>
    public ICommand StartResumeQuotaButtonCommand { get; internal set; }
    public ICommand ModifyAddressCommand { get; internal set; }
    public ICommand SetResponseCodeCommand { get; internal set; }
    public ICommand ShowContactHistoryCommand { get; internal set; }

    /// <summary>
    /// All eight dependencies are checked with Ensure.ArgumentNotNull before any of them is stored.
    /// </summary>
    public AddressRootListContentView(Serilog.ILogger logger, 
        IMainNavigationPage navigationPage, 
        ICommandFactory commandFactory, 
        ISettingsManager settingsManager, 
        IDispatcher dispatcher, 
        ICurrentUser currentUser,
        Nfield.Capi.Client.Maui.UI.IDialogs dialogs, 
        AddressRootListContentViewModel viewModel)
    {
        TordeRia.Ensure.ArgumentNotNull(navigationPage, nameof(navigationPage));
        TordeRia.Ensure.ArgumentNotNull(logger, nameof(logger));
        TordeRia.Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
        TordeRia.Ensure.ArgumentNotNull(settingsManager, nameof(settingsManager));
        TordeRia.Ensure.ArgumentNotNull(dispatcher, nameof(dispatcher));
        TordeRia.Ensure.ArgumentNotNull(currentUser, nameof(currentUser));
        TordeRia.Ensure.ArgumentNotNull(viewModel, nameof(viewModel));
        TordeRia.Ensure.ArgumentNotNull(dialogs, nameof(dialogs));
        _logger = logger;
        _navigationPage = navigationPage;
        _commandFactory = commandFactory;
        _settingsManager = settingsManager;
        _viewModel = viewModel;
        _dispatcher = dispatcher;
        _currentUser = currentUser;
        _dialogs = dialogs;
    }

    /// <summary>
    /// async void because it is supplied to the factory as the callback taking the target from
    /// PrepareAndGetNavigationTarget. Interviewing goes through NavigateTo, Quota pushes with false
    /// as the second argument where the other pushes pass true, and None only logs a warning; a
    /// value matched by no case does nothing.
    /// </summary>
    internal async void OnPrepareStartResume(NavigationTarjet navigateTarget)
    {
        switch (navigateTarget)
        {
            case NavigationTarjet.Interviewing:
                await _navigationPage.NavigateTo(NavigationItemId.WebUI).ConfigureAwait(false);
                break;

            case NavigationTarjet.Quota:
                await _navigationPage.PushAsync(NavigationItemId.Quota, false).ConfigureAwait(false);
                break;

            case NavigationTarjet.None:
                _logger.Warning("No navigation target selected");
                break;
        }
    }

    internal void OnElementClickedCallback(object o, EventArgs e)
    {
        
    }


    public void SetUpBaseCommands()
    {
        SetResponseCodeCommand = _commandFactory.Create(_viewModel, nameof(SetResponseCodeCommand), async (id) =>
        {
            _logger.Debug($"Running SetResponseCodeCommand params: {id}");
            _viewModel.FillCurrentUser(id.ToString());

            // Compares ListItemData.Id with id as given, whereas ShowContactHistoryCommand
            // compares against id?.ToString().
            var addressViewCell = _viewModel.AddressObservableList.FirstOrDefault(i => i.ListItemData.Id == id);
            addressViewCell.RefreshMenuStatus();

            await _navigationPage.PushAsync(NavigationItemId.AddressResponseCode, true).ConfigureAwait(false);
        });

        // CreateAsync splits the work: this lambda only returns the navigation target, and
        // OnPrepareStartResume is passed as the callback that takes it, along with false and the
        // dispatcher.
        StartResumeQuotaButtonCommand = _commandFactory.CreateAsync(_viewModel, nameof(StartResumeQuotaButtonCommand), async (object id) =>
        {
            _logger.Debug($"Running StartInterview Button params: {id}");
            // ConfigureAwait(true) resumes on the captured context, unlike the navigation awaits,
            // which pass false.
            return await _viewModel.PrepareAndGetNavigationTarget(id).ConfigureAwait(true);
        }, OnPrepareStartResume, false, _dispatcher);

        ModifyAddressCommand = _commandFactory.Create(_viewModel, nameof(ModifyAddressCommand), async (id) =>
        {
            _logger.Debug($"Running ModifyAddressCommand params: {id}");
            // Uses id?.ToString(), so a null id passes null to FillCurrentUser instead of failing
            // on this line.
            _viewModel.FillCurrentUser(id?.ToString());

            var addressViewCell = _viewModel.AddressObservableList.FirstOrDefault(i => i.ListItemData.Id == id);
            addressViewCell.RefreshMenuStatus();

            await _navigationPage.PushAsync(NavigationItemId.AddressDetails, true).ConfigureAwait(false);
        });

        ShowContactHistoryCommand = _commandFactory.Create(_viewModel, nameof(ShowContactHistoryCommand), async (id) =>
        {
            var addressViewCell =
                _viewModel.AddressObservableList.FirstOrDefault(i =>
                    i.ListItemData.Id == id?.ToString());
            addressViewCell.RefreshMenuStatus();

            _logger.Debug($"Running ShowContactLisyCommand params: {id}");

            // The dialog body is the contact history text that the view model returns for this id.
            await _dialogs.ShowOkDialogWithText(
                StringResources.address_contact_history_title,
                _viewModel.GetContactHistory(id?.ToString())).ConfigureAwait(true);
        });
    }


    internal void OnGetAddressesAction(IEnumerable<AddressItem> result)
    {
        _logger.Debug($"Running OnGetAddressesAction params: {result}");
        // Passes the click callback and all four commands with the result, so each row is given
        // the same command instances.
        _viewModel.ProcessGetAddressesListResult(result, OnElementClickedCallback, StartResumeQuotaButtonCommand,
            ModifyAddressCommand, SetResponseCodeCommand, ShowContactHistoryCommand);

        if (_settingsManager.GetBool(SettingKey.ScrollToCurrentAddress) && _currentUser.AddressId != null)
        {
            // Pairs each address with its position in result; if the current user's address is the
            // third item, Index is 2.
            var addressIndexPair = result.Select((a, i) => new { Address = a, Index = i })
                .FirstOrDefault(a => a.Address.AddressId == _currentUser.AddressId);

            if (addressIndexPair == null) return;
            // Clamps to the last row, since the observable list may hold fewer rows than result.
            // With a match at index 4 and 3 rows, the index becomes 2; with no rows, Count - 1 is
            // -1 and the next check returns.
            var addressIndex = Math.Min(addressIndexPair.Index, _viewModel.AddressObservableList.Count - 1);

            if (addressIndex < 0 || addressIndex >= _viewModel.AddressObservableList.Count) return;
            var keyHole = _viewModel.AddressObservableList[addressIndex];

        }
    }
}
