/*
 * Turns a list of sampling points into the cells shown on screen.
 * ProcessGetSamplingPointListResult copies the incoming items into SamplingPoints and then calls
 * CreateGenericListItem, which rebuilds SamplingPointList from them. For each point it looks up
 * the survey to read the hide-quota-page setting, and that setting picks the main button text.
 * Blocked points get a warning and no main-button command. An empty input yields a single
 * placeholder cell. ProcessResultAsync shows the message of a returned view result as a toast.
 */
using Nfield.Capi.Client.Maui.Helpers;
using Nfield.Capi.Client.Core.Business;
using Nfield.Capi.Client.Core.Business.Models;
using Nfield.Capi.Client.Maui.Models;
using Nfield.Capi.Client.Maui.App.Resources;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using Nfield.Capi.Client.Maui.Views;
using TordeRia;
using TordeRia.Nfield;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Nfield.Capi.Client.Maui.ViewModels.SamplingPoints
{
    public class SamplingPointListViewModel : BaseListViewModel, IExpectResult
    {
        internal SignInParameter _signInParam;
        private readonly ILogger _logger;
        private readonly IGetSurveyFunction _getSurveyFunction;
        private readonly INotifications _notifications;

        public ObservableCollection<ListItemViewCellModel> SamplingPointList { get; }
        /// <summary>
        /// Holds a copy of the last result and stays null until ProcessGetSamplingPointListResult
        /// runs, so calling CreateGenericListItem before that throws when it enumerates this list.
        /// </summary>
        internal List<SamplingPointItem> SamplingPoints;

        public SamplingPointListViewModel(
            ILogger logger,
            INotifications notifications,
            IGetSurveyFunction getSurveyFunction)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(notifications, nameof(notifications));
            Ensure.ArgumentNotNull(getSurveyFunction, nameof(getSurveyFunction));

            // ForContext(GetType()) tags every log event with the concrete runtime type, so a
            // subclass logs under its own name.
            _logger = logger.ForContext(GetType());
            _notifications = notifications;
            _getSurveyFunction = getSurveyFunction;

            Title = StringResources.title_sampling_point;

            LoadingText = StringResources.sample_list_loading;
            SamplingPointList = new ObservableCollection<ListItemViewCellModel>();
        }

        internal void ProcessGetSamplingPointListResult(IEnumerable<SamplingPointItem> result,
            ICommand mainActionButtonCommand, ICommand displayInstructionsButtonCommand)
        {
            _logger.Debug($"ProcessGetSurveyListResult result: {result}");

            // Copying into a new list means the source is enumerated only once, and later changes
            // to it don't reach the cells.
            SamplingPoints = new(result);
            CreateGenericListItem(mainActionButtonCommand, displayInstructionsButtonCommand);
        }

        public Task ProcessResultAsync(ViewResult viewResult)
        {
            // A null result means there is nothing to report, so a toast appears only for an
            // actual view result.
            if (viewResult != null)
            {
                _notifications.ShowToast(viewResult.Message);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true only when the survey exists, has the HideQuotaPage setting, and its value
        /// parses as a boolean true. For example "True" gives true, while "yes" gives false because
        /// the parse fails.
        /// </summary>
        public bool GetHideQuotaPage(string surveyId)
        {
            var hideQuotaPage = false;
            var surveyItem = _getSurveyFunction.Execute(surveyId);

            if (surveyItem != null)
            {
                var setting = surveyItem.Settings.FirstOrDefault(s => s.Setting == SurveySettingDefinition.HideQuotaPage);
                if (setting != null)
                {
                    // TryParse writes false to its out value on failure, so an unparsable setting
                    // counts as not hiding the quota page.
                    _ = bool.TryParse(setting.Value, out hideQuotaPage);
                }
            }

            return hideQuotaPage;
        }

        public void CreateGenericListItem(ICommand mainButtonCommand, ICommand displayInstructionsButtonCommand)
        {
            // Clearing first makes repeated calls replace the cells instead of appending
            // duplicates.
            SamplingPointList.Clear();

            var iconName = "near_me.png";

            foreach (var samplingPoint in SamplingPoints)
            {
                var hideQuotaPage = false;
                // The survey is looked up once per sampling point, with the same rule as
                // GetHideQuotaPage.
                var surveyItem = _getSurveyFunction.Execute(samplingPoint.SurveyId);

                if (surveyItem != null)
                {
                    var setting = surveyItem.Settings.FirstOrDefault(s => s.Setting == SurveySettingDefinition.HideQuotaPage);
                    if (setting != null)
                    {
                        _ = bool.TryParse(setting.Value, out hideQuotaPage);
                    }
                }
                var mainActionButtonText = StringResources.sample_list_buttons_open;
                // Surveys worked by address always show "open"; other survey types show "start" only
                // when the survey hides the quota page.
                switch (samplingPoint.SurveyType)
                {
                    case SurveyType.EuroBarometer:
                    case SurveyType.EuroBarometerAdvanced:
                        break;
                    default:
                        {
                            if (hideQuotaPage)
                                mainActionButtonText = StringResources.address_buttons_start;
                        }

                        break;
                }

                var item = new ListItemViewCellModel(new ListItem
                {
                    Id = samplingPoint.SamplingPointId,
                    Image = ImageSource.FromFile(iconName),
                    Title = samplingPoint.Name,
                    Subtitle = StringHelper.GetXOfYString(samplingPoint.SyncInfo),
                    Description = samplingPoint.Description,

                    MainActionButtonText = mainActionButtonText,

                    ContextMenuItems = GetContextMenu(samplingPoint, displayInstructionsButtonCommand),
                    WarningText = samplingPoint.IsBlocked ? StringResources.sample_list_warning_sync_required : null,
                })
                {
                    // A blocked point gets no command, so tapping its main button does nothing,
                    // and its WarningText asks for a sync.
                    MainActionButtonTapped = samplingPoint.IsBlocked ? null : mainButtonCommand,
                };

                SamplingPointList.Add(item);
            }

            // The placeholder has an empty Id and no button text or command, so it only carries
            // the empty-list message.
            if (!SamplingPoints.Any())
            {
                SamplingPointList.Add(new ListItemViewCellModel(new ListItem()
                {
                    Id = string.Empty,
                    Image = ImageSource.FromFile("ic_action_info.png"),
                    Title = StringResources.empty_samplingpoint_list,
                }));
            }
        }

        private static List<ContextMenuItem> GetContextMenu(SamplingPointItem samplingPointItem, ICommand displayInstructionsButtonCommand)
        {
            List<ContextMenuItem> items = new();
            // The instructions entry is offered only when the point has an image path; otherwise
            // the menu list is empty.
            if (samplingPointItem.ImagePath != null)
            {
                items.Add(new ContextMenuItem(ContextMenuId.ShowInstructionsImage,
                                samplingPointItem.SamplingPointId, displayInstructionsButtonCommand));
            }

            return items;
        }
    }
}
