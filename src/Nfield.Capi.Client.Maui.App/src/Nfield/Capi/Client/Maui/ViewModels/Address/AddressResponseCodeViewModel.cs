/*
 * Lets the user choose one response code for the current address and records it. OnResponseCodes
 * keeps only the selectable codes and turns them into a bound list of unselected options. Save
 * takes the first option the view has flagged as selected and maps it back to its code model. It
 * then sends that code with an identifier built from the current user's address, sampling point,
 * survey and interviewer. On success it may open the appointment page before closing this one;
 * otherwise it shows an error. OnResponseCodes must run before Save, because Save searches the
 * list it stores.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Nfield.Capi.Client.Core;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Core.ClientData;
using Nfield.Capi.Client.Maui.Models;
using TordeRia;
using TordeRia.Nfield.Capi.Interviewing.Service.Client;
using Serilog;

namespace Nfield.Capi.Client.Maui.ViewModels.Address
{
    using Resources = Nfield.Capi.Client.Maui.App.Resources;
    public class AddressResponseCodeViewModel : BaseViewModel
    {
        internal readonly ILogger _logger;
        private readonly ISetResponseCodeFunction _setResponseCodeFunction;
        private readonly ICurrentUser _currentUser;

        private ObservableCollection<ISelectableItem> _responseCodeOptions;
        public ObservableCollection<ISelectableItem> ResponseCodeOptions
        {
            get => _responseCodeOptions;
            internal set
            {
                _responseCodeOptions = value;
                OnPropertyChanged(nameof(ResponseCodeOptions));
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get => _errorText;
            set
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        private string _selectorTitle;
        public string SelectorTitle
        {
            get => _selectorTitle;
            set
            {
                _selectorTitle = value;
                OnPropertyChanged(nameof(SelectorTitle));
            }
        }

        /// <summary>
        /// Holds a deferred LINQ filter, so each search in Save enumerates the source sequence
        /// passed to OnResponseCodes again.
        /// </summary>
        internal IEnumerable<SurveyResponseCodeModel> _responseCodesList;

        public AddressResponseCodeViewModel(ILogger logger,
            ISetResponseCodeFunction setResponseCodeFunction,
            ICurrentUser currentUser)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(setResponseCodeFunction, nameof(setResponseCodeFunction));
            Ensure.ArgumentNotNull(currentUser, nameof(currentUser));

            _logger = logger;
            _setResponseCodeFunction = setResponseCodeFunction;
            _currentUser = currentUser;
            SelectorTitle = Resources.StringResources.address_editor_response_title;
        }

        public void OnResponseCodes(IEnumerable<SurveyResponseCodeModel> responseCodes)
        {
            // A null IsSelectable counts as false, so such codes never appear as options.
            _responseCodesList = responseCodes.Where(rc => rc.IsSelectable.GetValueOrDefault());
            ResponseCodeOptions = CreateSelectorList(_responseCodesList);
        }

        internal static ObservableCollection<ISelectableItem> CreateSelectorList(IEnumerable<SurveyResponseCodeModel> codeList)
        {
            // Every option starts unselected, and its Id carries the response code so that Save
            // can find the matching model.
            return new ObservableCollection<ISelectableItem>(codeList.Select(code => new SelectorOption
            {
                Id = code.ResponseCode,
                Value = code.Description,
                Selected = false
            }));
        }

        public virtual async Task Save()
        {
            // If several options are flagged, the first one wins. A null option list, or one with
            // nothing selected, goes to the error branch.
            var selectedItem = ResponseCodeOptions?.FirstOrDefault(s => s.Selected);
            if (selectedItem != null)
            {
                ErrorText = null;
                // Any earlier error is cleared first. If no model matches the Id, nothing further
                // happens and no error is set.
                var c = _responseCodesList.FirstOrDefault(rc => rc.ResponseCode.Equals(selectedItem.Id));

                if (c != null)
                {
                    if (_setResponseCodeFunction.Execute(new AddressIdentifier()
                    {
                        AddressId = _currentUser.AddressId,
                        SamplingPointId = _currentUser.SamplingPointId,
                        SurveyId = _currentUser.SurveyId,
                        InterviewerId = _currentUser.InterviewerId
                    }, c))
                    {
                        // Opens the appointment page only when AllowAppointment is true (null
                        // counts as false) and IsDefinite equals false.
                        if (c.AllowAppointment.GetValueOrDefault() && c.IsDefinite == false)
                        {
                            // The appointment page is pushed first and this page is popped
                            // afterwards, with a success result either way.
                            await RootPage.PushAsync(NavigationItemId.CreateAppointment, false).ConfigureAwait(true);
                        }

                        await RootPage.PopAsync(new ViewResult(ViewResultType.Success, "Success"), true).ConfigureAwait(false);
                    }
                    else
                    {
                        // The set call reported failure, so the page stays open with an error.
                        ErrorText = Resources.StringResources.address_editor_response_error_set;
                    }
                }
            }
            else
            {
                // Nothing was chosen, so the user is asked to pick a code.
                ErrorText = Resources.StringResources.address_editor_response_error;
            }
        }
    }
}
