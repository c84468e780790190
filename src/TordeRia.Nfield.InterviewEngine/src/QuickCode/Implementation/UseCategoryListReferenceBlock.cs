/*
 * A category-list reference block that supplies only its block type; the reading comes from
 * CategoryListReferenceBlockBase.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.UseCategoryListReference)]
	internal sealed class UseCategoryListReferenceBlock : CategoryListReferenceBlockBase, ICategoryListReferenceBlock
	{
		public override BlockType BlockType
		{
			get { return BlockType.UseCategoryListReference; }
		}
	}
}
