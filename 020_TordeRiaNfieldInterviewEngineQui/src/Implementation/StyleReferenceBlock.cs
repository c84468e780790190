/*
 * Reads one argument that names a style. If bytes remain after it, the block is treated as a style
 * definition and the reference is discarded, and that discarded reference is what IsDefinition
 * reports. SimpleTextBlock uses this flag to decide whether to strip leading whitespace.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.TextStyleReference)]
	internal class StyleReferenceBlock : BlockBase, IStyleReferenceBlock
	{
		private readonly IArgumentFactory _argumentFactory;

		public StyleReferenceBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory) : base(document)
		{
			Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

			_argumentFactory = argumentFactory;
		}

		public override BlockType BlockType
		{
			get { return BlockType.TextStyleReference; }
		}

		public bool IsDefinition { get { return StyleReference == null; } }

		public IArgument StyleReference { get; private set; }

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			StyleReference = _argumentFactory.CreateArgumentFromReader(this, reader);
			if (!reader.IsAtEndOfStream)
			{
				StyleReference = null; //this is a definition
			}
		}

		/// <summary>
		/// Reports whitespace only no matter what was read.
		/// </summary>
		protected override bool IsWhitespaceOnly
		{
			get
			{
				return true;
			}
		}
	}
}
