/*
 * Reads a text style reference from one argument. If bytes remain after that argument, the
 * reference is dropped and the block counts as a style definition. SimpleTextBlock checks
 * IsDefinition on a preceding block of this kind to decide whether to strip leading whitespace.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.TextStyleReference)]
    internal class StyleReferenceBlock : BlockBase, IStyleReferenceBlock
    {
        #region Properties

        public override BlockType BlockType
        {
            get
            { 
                return BlockType.TextStyleReference;
            }
        }
        /// <summary>
        /// True when no reference was read, or when one was discarded because the stream held extra
        /// data.
        /// </summary>
        public bool IsDefinition => StyleReference == null;

        public IArgument StyleReference { get; private set; }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            StyleReference = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            if (!reader.IsAtEndOfStream())
            {
                // This is invalid, referencing a style while defining it. Throw away the reference as it has no use..
                StyleReference = null;
            }
        }

        /// <summary>
        /// Always true, so this block counts as whitespace only whatever its content.
        /// </summary>
        protected override bool IsWhitespaceOnly
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
