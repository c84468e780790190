/*
 * A compound block whose contents are only a text-block argument giving the template name. It
 * reads no inner blocks itself, and an argument of another type leaves TemplateName null.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.Template)]
	internal sealed class TemplateBlock : CompoundBlockBase, ITemplateBlock
	{
		private readonly IArgumentFactory _argumentFactory;
		public TemplateBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory) : base(document, blockFactory)
		{
			Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

			_argumentFactory = argumentFactory;
		}

		public ITextBlockArgument TemplateName { get; private set; }

		public override BlockType BlockType
		{
			get { return BlockType.Template; }
		}

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			TemplateName = _argumentFactory.CreateArgumentFromReader(this, reader) as ITextBlockArgument;
		}
	}
}
