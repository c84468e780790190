/*
 * Renders one node of a quota tree and, through recursion, its whole subtree. The constructor
 * checks its dependencies, loads the XAML, wraps the node in a view model that becomes the binding
 * context, and then builds one child view per child node. Every child view shares the same logger,
 * command factory, animation helper and selection callback. XAML-wired handlers forward taps to
 * the view model and trigger child-stack animations.
 */
namespace Nfield.Capi.Client.Forms.Views.QuotaOld
{
    using System;
    using System.ComponentModel;
    using TordeRia;
    using Serilog;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Nfield.Capi.Client.Forms.Models;
    using Nfield.Capi.Client.Forms.ViewModels.QuotaOld;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuotaOldTreeNodeContentView : ContentView
    {
        readonly ILogger _logger;

        internal TreeNodeOldItem _treeNodeData;

        readonly QuotaOldTreeNodeContentViewModel _viewModel;

        readonly IQuotaOldAnimationHelper _quotaAnimationHelper;

        readonly Action<QuotaOldTreeNodeContentViewModel> _callbackUpdateSelection;
         
        internal double _childrenCurrentHeight = 0;

        /// <summary>
        /// Reads and writes go to the view model only. Setting this does not change _treeNodeData
        /// and does not rebuild the child views.
        /// </summary>
        public TreeNodeOldItem NodeData
        {
            get => _viewModel.NodeData;
            set => _viewModel.NodeData = value;
        }

        public QuotaOldTreeNodeContentView(ILogger logger, ICommandFactory commandFactory,
            TreeNodeOldItem data,
            IQuotaOldAnimationHelper quotaAnimationHelper,
            Action<QuotaOldTreeNodeContentViewModel> callbackUpdateSelection)
        {
            Ensure.ArgumentNotNull(logger, nameof(logger));
            Ensure.ArgumentNotNull(data, nameof(data));
            Ensure.ArgumentNotNull(callbackUpdateSelection, nameof(callbackUpdateSelection));
            Ensure.ArgumentNotNull(quotaAnimationHelper, nameof(quotaAnimationHelper));
            Ensure.ArgumentNotNull(commandFactory, nameof(commandFactory));

            _quotaAnimationHelper = quotaAnimationHelper;
            InitializeComponent();

            _logger = logger;
            _treeNodeData = data;
            _callbackUpdateSelection = callbackUpdateSelection;

            // The view model receives the same selection callback that is passed down to every
            // child view.
            _viewModel = new QuotaOldTreeNodeContentViewModel(_logger, _treeNodeData, commandFactory, _callbackUpdateSelection);

            BindingContext = _viewModel;

            // Each child's constructor renders its own children, so the whole subtree is built
            // eagerly here.
            RenderChildrenNodeViews(commandFactory);
        }

        /// <summary>
        /// Passes true as the final argument. The property-change path at
        /// ChildrenStackLayoutChanged omits that argument.
        /// </summary>
        internal void OnLayoutChanged(object sender, EventArgs e)
        {
            _quotaAnimationHelper.AnimateChildrenStack(_logger, this, ItemStackLayout.Height, true);
        }

        internal void TapItemCommand(object sender, EventArgs e)
        {
            // The tapped sender is passed through as the command parameter.
            _viewModel.TapItemCommand.Execute(sender);
        }

        void RenderChildrenNodeViews(ICommandFactory commandFactory)
        {
            _logger.Debug("Rendering ChildrenNodeViews");

            // A null Children list makes this node a leaf with an empty child stack.
            if (_treeNodeData.Children != null)
            {
                foreach (var child in _treeNodeData.Children)
                {
                    ChildrenStackLayout.Children.Add(new QuotaOldTreeNodeContentView(_logger, commandFactory, child,
                        _quotaAnimationHelper,
                        _callbackUpdateSelection));
                }
            }
        }

        internal void ChildrenStackLayoutChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change other than "IsTabStop" is ignored, and the name is compared
            // case-sensitively.
            if (e.PropertyName.Equals("IsTabStop", StringComparison.Ordinal))
            {
                _quotaAnimationHelper.AnimateChildrenStack(_logger, this, ItemStackLayout.Height);
            }
        }
    }
}
