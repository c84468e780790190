#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Heading)]
    internal class HeadingBlock : CompoundBlockBase
    {
        public override BlockType BlockType
        {
            get { return BlockType.Heading; }
        }

        protected override void ReadBlockContents(Stream reader,
            IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Skip the expression/filter at the end
            // they are used by the compiler, not by the interview engine
            reader.ReadByte();
            // The skipped byte must be consumed first, or it would be read as the start of a child
            // block.
            this.ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }
    }
}
