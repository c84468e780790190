/*
 * Sets up a quota list cell: it builds the XAML layout and binds it to a
 * ListQuotaItemViewCellModel. The public constructor gets the logger, animation helper and event
 * tracker from the global dependency resolver and passes the cell's current binding context. The
 * internal constructor takes these values directly. Both constructors call one setup method, which
 * loads the layout before it assigns the binding context.
 */
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using TordeRia;
using Nfield.Capi.Client.Core.Logging;
using Nfield.Capi.Client.Maui.UI;
using Nfield.Capi.Client.Maui.ViewModels.DataTemplates;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Maui.Views.DataTemplates;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ListQuotaItemViewCell : ViewCell
{
    /// <summary>
    /// After setup this is the same object as BindingContext, and it is null when the given context
    /// has another type.
    /// </summary>
    internal ListQuotaItemViewCellModel _viewModel;
    private ILogger _logger;
    internal double _expandableAreaHeight;
    internal IAppCenterEventTraker _appCenterEventTraker;

    public ListQuotaItemViewCell()
    {
        SetUpBindingContext(DependencyResolverProvider.Current.Resolve<ILogger>(), DependencyResolverProvider.Current.Resolve<IAnimationHelper>(), BindingContext);
        _appCenterEventTraker = DependencyResolverProvider.Current.Resolve<IAppCenterEventTraker>();
    }

    /// <summary>
    /// Checks every argument for null before any field is set.
    /// </summary>
    internal ListQuotaItemViewCell(ILogger logger, IAnimationHelper animationHelper, IAppCenterEventTraker appCenterEventTraker, object bindingContext)
    {
        Ensure.ArgumentNotNull(logger, nameof(logger));
        Ensure.ArgumentNotNull(animationHelper, nameof(animationHelper));
        Ensure.ArgumentNotNull(bindingContext, nameof(bindingContext));
        Ensure.ArgumentNotNull(appCenterEventTraker, nameof(appCenterEventTraker));

        _appCenterEventTraker = appCenterEventTraker;

        SetUpBindingContext(logger, animationHelper, bindingContext);
    }

    private void SetUpBindingContext(ILogger logger, IAnimationHelper animationHelper, object bindingContext)
    {
        InitializeComponent();

        // The as cast gives null instead of throwing when the context is not a
        // ListQuotaItemViewCellModel, and the cell is then left with no binding context.
        BindingContext = _viewModel = bindingContext as ListQuotaItemViewCellModel;
        _logger = logger;
        _logger.ForContext(GetType());
    }
}
