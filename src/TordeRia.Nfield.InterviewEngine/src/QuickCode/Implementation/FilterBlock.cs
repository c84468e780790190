/*
 * Filter block exposed through IIfBlock, holding a single Condition argument.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [BlockDefinition(BlockType.Filter)]
    internal class FilterBlock : CompoundBlockBase, IIfBlock
    {
        public override BlockType BlockType
        {
            get { return BlockType.Filter; }
        }

        protected override void ReadBlockContents(Stream reader,
            IBlockFactory blockFactory, IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Only the condition is read; unlike EndpageBlock and FormItemBlock, this method does
            // not call ReadInnerBlocks.
            this.Condition = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }

        public IArgument Condition { get; private set; }
    }
}
