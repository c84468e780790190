/*
 * Builds a quota list cell whose services come either from the global resolver or, through the
 * internal constructor, from the caller. Both constructors end in one setup step that loads the
 * XAML, takes the binding context as the cell's view model and stores the logger.
 */
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Forms.UI;
using Nfield.Capi.Client.Forms.ViewModels.DataTemplates;

using TordeRia;
using TordeRia.DependencyInjection;

using Serilog;

using Xamarin.Forms.Xaml;

namespace Nfield.Capi.Client.Forms.Views.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListQuotaItemViewCell
    {
        internal ListQuotaItemViewCellModel _viewModel;
        ILogger _logger;
        internal double _expandableAreaHeight = 0;
        internal readonly IAppCenterEventTraker _appCenterEventTraker;

        /// <summary>
        /// Takes every service from DependencyResolverProvider.Current and hands the cell's current
        /// BindingContext to setup.
        /// </summary>
        public ListQuotaItemViewCell()
        {
            SetUpBindingContext(
                DependencyResolverProvider.Current.Resolve<ILogger>(),
                DependencyResolverProvider.Current.Resolve<IAnimationHelper>(),
                BindingContext);

            // Assigned after setup here, whereas the internal constructor stores the tracker
            // before setup.
            _appCenterEventTraker = DependencyResolverProvider.Current.Resolve<IAppCenterEventTraker>();
        }

        internal ListQuotaItemViewCell(
            ILogger logger,
            IAnimationHelper animationHelper,
            IAppCenterEventTraker appCenterEventTraker,
            object bindingContext)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(animationHelper, nameof(animationHelper));
            Ensure.ArgumentNotNull(bindingContext, nameof(bindingContext));
            Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));

            _appCenterEventTraker = appCenterEventTraker;
            SetUpBindingContext(logger, animationHelper, bindingContext);
        }

        void SetUpBindingContext(ILogger logger, IAnimationHelper animationHelper, object bindingContext)
        {
            InitializeComponent();
            // The as cast leaves both the property and the field null for any other context type
            // instead of throwing.
            BindingContext = _viewModel = bindingContext as ListQuotaItemViewCellModel;
            _logger = logger;
            _logger.ForContext(GetType());
        }
    }
}
