namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine.Interfaces;
    using TordeRia.Nfield.InterviewEngine.QuickCode;
    using TordeRia.Nfield.StructuredDocuments;

    [Binding(typeof(System.ServiceModel.IExtension<ExecutionContext>), AllowMultipleBindings = true)]
    internal sealed class StylesLoader : Interfaces.IStylesLoader, System.ServiceModel.IExtension<ExecutionContext>
    {
        /// <summary>
        /// The current context
        /// </summary>
        internal Interfaces.IExecutionContext ExecutionContext;

        /// <summary>
        /// The variable values helper
        /// </summary>
        private Interfaces.IVariableValuesHelper _variableValuesHelper;

        /// <summary>
        /// The position
        /// </summary>
        private IPosition _position;

        private readonly IChangeFactory _changeFactory;

        public StylesLoader(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
        }

        /// <summary>
        /// Gets the variable values helper.
        /// </summary>
        /// <value>
        /// The variable values helper.
        /// </value>
        private Interfaces.IVariableValuesHelper VariableValuesHelper
        {
            get { return _variableValuesHelper ?? (_variableValuesHelper = this.ExecutionContext.GetExtension<Interfaces.IVariableValuesHelper>()); }
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        private IPosition Position
        {
            get { return _position ?? (_position = this.ExecutionContext.GetExtension<IPosition>()); }
        }

        /// <summary>
        /// Reloads the styles.
        /// </summary>
        /// <param name="currentBlock">The current block.</param>
        public void ReloadStyles(IBlock currentBlock)
        {
            // The language is read first. It selects which language block supplies the styles.
            var language = this.VariableValuesHelper.CurrentLanguage;

            // A null argument falls back to the position's current block.
            if (currentBlock == null)
            {
                currentBlock = this.Position.Current.Block;
            }

            // Find the block for the current language.
            // Search from the down-most block up. Takes care of subroutines
            INewBlock block = currentBlock as INewBlock ?? currentBlock.FindTypedParent<INewBlock>();

            // Style ids are compared case-insensitively, so "Title" and "title" are one style and
            // the later one wins.
            var styles = new Dictionary<string, Style>(StringComparer.OrdinalIgnoreCase);
            // With no enclosing new block, the styles become empty, and the change is still
            // recorded below.
            if (block != null)
            {
                // Look for language specific styles in the block with the specified language.
                var languageBlock = (!string.IsNullOrEmpty(language)) ? block.FindLanguage(language) : null;

                // If no language specific block found, use the first block.
                AddStyles(languageBlock ?? block, styles);
            }

            // The old styles go into the change history before they are replaced, so an undo
            // restores them. Reversing the two lines would record the new styles instead.
            this.Position.Current.ChangeHistory.Add(_changeFactory.CreateStylesChange(this.ExecutionContext.Styles));
            this.ExecutionContext.Styles = styles.Values;
        }

        /// <summary>
        /// Attaches the specified owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public void Attach(ExecutionContext owner)
        {
            Ensure.ArgumentNotNull(owner, "owner");
            this.ExecutionContext = owner;
        }

        /// <summary>
        /// Detaches the specified owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public void Detach(ExecutionContext owner)
        {
            // Cached lookups are cleared so a later attach resolves them from the new context.
            this.ExecutionContext = null;
            _position = null;
            _variableValuesHelper = null;
        }

        /// <summary>
        /// Recurses to the root first, so ancestors' styles are added before descendants overwrite
        /// them. If the parent has "a" blue and the child has "a" red, the result is red.
        /// </summary>
        private static void AddStyles(IDocumentElement<IBlock> block, IDictionary<string, Style> styles)
        {
            // Add the parent styles first since they can be overridden
            if (block.Parent != null && block.Parent.Element != null)
            {
                AddStyles(block.Parent.Element, styles);
            }

            var stylesOwner = block as IStylesOwner;
            if (stylesOwner != null)
            {
                // Overrite the found styles. 
                // This ensures that child blocks override the parent block's styles.
                foreach (var style in stylesOwner.Styles)
                {
                    // Within one owner, a repeated style id also resolves to the last occurrence.
                    styles[style.StyleId] = style;
                }
            }
        }
    }
}
