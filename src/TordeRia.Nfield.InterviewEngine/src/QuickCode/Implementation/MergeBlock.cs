/*
 * Reads a merge block from the stream as two leading arguments followed by its nested blocks; this
 * class reads the two arguments but does not keep them.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;


	[BlockDefinition(BlockType.Merge)]
	internal class MergeBlock : CompoundBlockBase, IMergeBlock
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Merge;
			}
		}

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			argumentFactory.CreateArgumentFromReader(this, reader, blockFactory); // Category reference
			argumentFactory.CreateArgumentFromReader(this, reader, blockFactory); // Append to old categories?
			// Inner blocks are read only after both arguments, because the stream is consumed
			// strictly in order.
			this.ReadInnerBlocks(reader, blockFactory, argumentFactory);
		}
	}
}
