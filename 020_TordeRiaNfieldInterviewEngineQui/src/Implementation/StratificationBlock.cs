/*
 * A jump block tagged as stratification; all of its reading comes from JumpBlockBase, which
 * receives the argument factory.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.Stratification)]
	internal class StratificationBlock : JumpBlockBase
	{
		public StratificationBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory)
			: base(document, argumentFactory)
		{
		}

		public override BlockType BlockType
		{
			get { return BlockType.Stratification; }
		}
	}
}
