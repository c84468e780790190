/*
 * Represents a return from a subroutine; it supplies only its block type and reads no contents of
 * its own beyond what BlockBase does.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.ReturnFromSubroutine)]
	internal sealed class ReturnBlock : BlockBase, IReturnBlock
	{
		public ReturnBlock(IDocument<IBlock> document) : base(document)
		{
		}

		public override BlockType BlockType
		{
			get { return BlockType.ReturnFromSubroutine; }
		}
	}
}
