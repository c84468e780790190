/*
 * Ends an interview on screen: Initialize stores an EndInterviewParameter, and when the page
 * appears it runs the end-interview function through AppearingCommand. OnEndInterviewResult then
 * pushes the location or appointment page, or returns to the root. _pageHasBeenPushed marks that a
 * follow-up page was pushed, so coming back to this page sends the user to the root instead of
 * repeating the function.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Nfield.Capi.Client.Commands;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.ViewModels;
using TordeRia;

namespace Nfield.Capi.Client.Maui.Views
{
    public partial class EndInterviewPage : ContentPage, IExtraInit
    {
        internal EndInterviewViewModel _viewModel;
        
        public ICommand AppearingCommand { get; protected set; }
        
        private readonly IMainNavigationPage _mainNavigationPage;
        /// <summary>
        /// Must be set through Initialize before the page appears; while it is null, OnAppearing
        /// only navigates to the root.
        /// </summary>
        internal EndInterviewParameter InitParameters;
        /// <summary>
        /// Set only when a follow-up page is pushed; it is cleared on the next appearance.
        /// </summary>
        internal bool _pageHasBeenPushed;
        
        
        public EndInterviewPage(
            IMainNavigationPage mainNavigation,
            ICommandFactory commandFactory,
            IEndInterviewFunction endInterviewFunction)
        {
            Ensure.ArgumentNotNull(mainNavigation, nameof(mainNavigation));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));
            Ensure.ArgumentNotNull(endInterviewFunction, nameof(endInterviewFunction));
            
            
            InitializeComponent();

            _mainNavigationPage = mainNavigation;
            InitParameters = null;

            // Must run before the command is built, because the factory receives _viewModel.
            SetUpBindingContext();

            // The command passes the parameter to endInterviewFunction.Execute and hands that
            // call's result to OnEndInterviewResult.
            AppearingCommand = commandFactory.Create<EndInterviewParameter, EndInterviewParameter>(
                _viewModel,
                nameof(AppearingCommand),
                endInterviewFunction.Execute,
                OnEndInterviewResult,
                true,
                Dispatcher);
        }

        protected override void OnAppearing()
        {
            // Both flags are cleared first so that a later appearance with fresh parameters runs
            // the command again.
            if (_pageHasBeenPushed || InitParameters == null)
            {
                _pageHasBeenPushed = false;
                InitParameters = null;

                // An unknown page is active and already visible. Move to root
                Dispatcher.Dispatch(() => _mainNavigationPage.NavigateTo(NavigationItemId.Root).ConfigureAwait(false));
            }
            else
            {
                AppearingCommand.Execute(InitParameters);
            }
        }

        internal void SetUpBindingContext()
        {
            BindingContext = _viewModel = new EndInterviewViewModel();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it cannot leave this page.
            return true;
        }

        public void Initialize(object parameter)
        {
            // Only EndInterviewParameter is accepted, which lets the cast below succeed.
            Ensure.ParameterTypeIsSupported(((dynamic)parameter).GetType(), new[] { typeof(EndInterviewParameter) });
            
            InitParameters = parameter as EndInterviewParameter;
        }


        internal void OnEndInterviewResult(EndInterviewParameter parameter)
        {
            // With AllowLocationValidation true and EndReason LockedByManager, the appointment
            // branch is skipped and the user goes to the root.
            if (parameter.AllowLocationValidation)
            {
                if (parameter.EndReason != EndReasonNational.LockedByManager)  
                {
                    _pageHasBeenPushed = true;
                    _mainNavigationPage.PushAsync(NavigationItemId.Location, true).ConfigureAwait(true);
                    return;
                }
            }
            else if (parameter.AllowCreateAppointment)
            {
                _pageHasBeenPushed = true;
                _mainNavigationPage.PushAsync(NavigationItemId.CreateAppointment, false).ConfigureAwait(true);
                return;
            }

            _mainNavigationPage.NavigateTo(NavigationItemId.Root).ConfigureAwait(false);
        }
    }
}
