namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	/// <summary>
	/// A category list reference block, told apart from others only by its block type.
	/// </summary>
	[BlockDefinition(BlockType.UseCategoryListReference)]
	sealed class UseCategoryListReferenceBlock : CategoryListReferenceBlockBase, ICategoryListReferenceBlock
	{
		public UseCategoryListReferenceBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory) : base(document, blockFactory, argumentFactory)
		{
		}

		public override BlockType BlockType
		{
			get { return BlockType.UseCategoryListReference; }
		}
	}
}
