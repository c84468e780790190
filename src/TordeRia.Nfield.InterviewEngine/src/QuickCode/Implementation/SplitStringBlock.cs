/*
 * Reads a string-split instruction from four arguments in stream order: the variable that receives
 * the result count, the variable that receives the parts, the string to split and the delimiter.
 * The first two must be variable references, each followed by its array index. The last two may be
 * text or a variable reference, and only a variable reference has an array index after it in the
 * stream.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.SplitString)]
    internal class SplitStringBlock : CompoundBlockBase, ISplitStringBlock
    {
        #region Overrides

        public override BlockType BlockType
        {
            get
            {
                return BlockType.SplitString;
            }
        }
        #endregion

        #region Properties

        public IVariableReferenceArgument ResultCount { get; set; }

        public IVariableReferenceArgument Result { get; set; }

        public IArgument StringToSplit { get; set; }

        public IArgument Delimiter { get; set; }

        #endregion
        #region Protected

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // This order matches the stream layout; swapping any two reads would misalign the rest
            // of the data.
            ResultCount = ReadVariableReferenceArgument(reader, blockFactory, argumentFactory);
            Result = ReadVariableReferenceArgument(reader, blockFactory, argumentFactory);
            StringToSplit = ReadTextOrVariableReference(reader, blockFactory, argumentFactory);
            Delimiter = ReadTextOrVariableReference(reader, blockFactory, argumentFactory);
        }

        private IVariableReferenceArgument ReadVariableReferenceArgument(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            // A direct cast, so any other argument type throws an InvalidCastException.
            var variableReferenceArgument = (IVariableReferenceArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            variableReferenceArgument.LoadArrayIndex(this, reader, argumentFactory, blockFactory);
            return variableReferenceArgument;
        }

        private IArgument ReadTextOrVariableReference(Stream reader, IBlockFactory blockFactory, 
            IArgumentFactory argumentFactory)
        {
            var textOrReference = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

            var variableReference = textOrReference as IVariableReferenceArgument;
            // Any other argument type, such as text, has no array index data, so nothing more is
            // read for it.
            if (variableReference != null)
            {
                variableReference.LoadArrayIndex(this, reader, argumentFactory, blockFactory);
            }

            return textOrReference;
        }

        #endregion
    }
}
