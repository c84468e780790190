/*
 * An argument whose value is a whole block, read through the block factory into the loading
 * parent's document under that parent. The cast throws if the block read is not compound.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[ArgumentDefinition(ArgumentType.TextBlock)]
	internal class TextBlockArgument : ITextBlockArgument
	{
		private readonly IBlockFactory _blockFactory;
		public TextBlockArgument(IBlockFactory blockFactory)
		{
			Ensure.ArgumentNotNull(blockFactory, "blockFactory");

			_blockFactory = blockFactory;
		}

		public ICompoundBlock TextBlock { get; private set; }

		public ArgumentType ArgumentType
		{
			get { return ArgumentType.TextBlock; }
		}

		public void LoadFrom(IDocumentElement<IBlock> loadingParent, System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(loadingParent, "loadingParent");
			Ensure.ArgumentNotNull(reader, "reader");

			TextBlock = (ICompoundBlock)_blockFactory.CreateBlockFromReader(loadingParent.Document, loadingParent, reader);
		}
	}
}
