/*
 * Recomputes the context's active styles for a block. It finds the nearest INewBlock (the block
 * itself or an ancestor), uses that block's language block for the current language when one
 * exists, and gathers styles from the chosen block and all its ancestors. The previous styles go
 * onto the current position's change history as a StylesChange before the new set replaces them,
 * so a reload can be undone. Extensions are looked up lazily and cleared on Detach.
 */
using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
    internal sealed class StylesLoader : ExecutionContextExtensionBase<IStylesLoader>, IStylesLoader
    {
        private IVariableValuesHelper _variableValuesHelper;
        private IPosition _position;
        private readonly IChangeFactory _changeFactory;

        public StylesLoader(IChangeFactory changeFactory)
        {
            Ensure.ArgumentNotNull(changeFactory, "changeFactory");
            _changeFactory = changeFactory;
        }

        private IVariableValuesHelper VariableValuesHelper => _variableValuesHelper ?? (_variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>());

        private IPosition Position => _position ?? (_position = ExecutionContext.GetExtension<IPosition>());

        /// <summary>
        /// Recurses up to the root first and applies this block's styles last, so a style id
        /// defined nearer the block overrides the same id from an ancestor. Ids match
        /// case-insensitively through the caller's dictionary comparer: if the root defines "title"
        /// and a child defines "TITLE", the child's style wins.
        /// </summary>
        private static void AddStyles(IDocumentElement<IBlock> block, IDictionary<string, Style> styles)
        {
            if (block.Parent != null && block.Parent.Element != null)
            {
                AddStyles(block.Parent.Element, styles);
            }

            if (block is IStylesOwner ownerBlock)
            {
                foreach (var style in ownerBlock.Styles)
                {
                    styles[style.StyleId] = style;
                }
            }
        }

        public void ReloadStyles(IBlock currentBlock)
        {
            var currentLanguage = VariableValuesHelper.CurrentLanguage;

            // A null block falls back to the block at the current position. If that is also null,
            // nothing changes and no undo entry is recorded.
            if (currentBlock == null)
            {
                currentBlock = Position.Current.Block;
            }

            if (currentBlock == null)
            {
                return;
            }

            var blockWithLanguage = currentBlock as INewBlock ?? currentBlock.FindTypedParent<INewBlock>();

            var newStyles = new Dictionary<string, Style>(StringComparer.OrdinalIgnoreCase);
            // Without an INewBlock, newStyles stays empty and the context ends up with no styles.
            if (blockWithLanguage != null)
            {
                IBlock currentLanguageBlock = null;
                // With no current language, or no language block found for it, the INewBlock
                // itself is where style gathering starts.
                if (!string.IsNullOrEmpty(currentLanguage))
                {
                    currentLanguageBlock = blockWithLanguage.FindLanguage(currentLanguage);
                }

                AddStyles(
                    (IDocumentElement<IBlock>)currentLanguageBlock ?? blockWithLanguage,
                    newStyles);
            }

            // Recorded before the assignment so the change holds the old styles.
            Position.Current.ChangeHistory.Add(_changeFactory.CreateStylesChange(ExecutionContext.Styles));
            ExecutionContext.Styles = newStyles.Values;
        }

        public override void Detach(IExecutionContext owner)
        {
            base.Detach(owner);
            _position = null;
            _variableValuesHelper = null;
        }
    }
}
