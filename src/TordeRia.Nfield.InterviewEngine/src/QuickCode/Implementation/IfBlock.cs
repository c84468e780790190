/*
 * Reads a conditional block: a leading argument, then the condition argument, then the nested
 * blocks that the condition governs.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;
using System.IO;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.If)]
    internal class IfBlock : CompoundBlockBase, IIfBlock
    {
        public override BlockType BlockType
        {
            get
            {
                return BlockType.If;
            }
        }

        public IArgument Condition { get; internal set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            // The condition is the second argument in the stream. The first is consumed beforehand
            // so that the reader sits at the condition, and the inner blocks follow only after
            // both arguments.
            Condition = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            ReadInnerBlocks(reader, blockFactory, argumentFactory);
        }
    }
}
