/*
 * Reads a label block whose content is a single text-block argument, kept as Value.
 */
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Label)]
    internal class LabelBlock : CompoundBlockBase, ILabelBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.Label;
            }
        }

        public ITextBlockArgument Value { get; private set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            // The cast throws if the stream holds a different argument kind here. No inner blocks
            // are read, even though the class is compound.
            Value = (ITextBlockArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
