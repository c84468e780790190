/*
 * Reads one argument naming the language to switch to. If that argument is not text, Language is
 * null instead of an error being raised.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.SwitchLanguage)]
	internal class SwitchLanguageBlock : BlockBase, ISwitchLanguageBlock
	{
		private readonly IArgumentFactory _argumentFactory;

		public SwitchLanguageBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory) : base(document)
		{
			Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

			_argumentFactory = argumentFactory;
		}

		public override BlockType BlockType
		{
			get { return BlockType.SwitchLanguage; }
		}

		public ITextArgument Language { get; private set; }

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Language = _argumentFactory.CreateArgumentFromReader(this, reader) as ITextArgument;
		}
	}
}
