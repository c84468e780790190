/*
 * A compound text container whose contents are just its inner blocks. It always reports whitespace
 * only, whatever those inner blocks contain.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.Text)]
	internal class TextBlock : CompoundBlockBase
	{
		public TextBlock(IDocument<IBlock> document, IBlockFactory blockFactory) : base(document, blockFactory)
		{
		}

		public override BlockType BlockType
		{
			get { return BlockType.Text; }
		}

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			ReadInnerBlocks(reader);
		}

		protected override bool IsWhitespaceOnly
		{
			get
			{
				return true;
			}
		}
	}
}
