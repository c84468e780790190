namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	/// <summary>
	/// Rendering options, given as a text block argument.
	/// </summary>
	[BlockDefinition(BlockType.UserInterfaceOptions)]
	internal sealed class UserInterfaceOptionsBlock : CompoundBlockBase, IUserInterfaceOptionsBlock
	{
		private readonly IArgumentFactory _argumentFactory;
		public UserInterfaceOptionsBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
			: base(document, blockFactory)
		{
			Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

			_argumentFactory = argumentFactory;
		}

		public ITextBlockArgument Options { get; private set; }

		public override BlockType BlockType
		{
			get { return BlockType.UserInterfaceOptions; }
		}

		public InputItemConstraintType ConstraintType
		{
			get { return InputItemConstraintType.RenderingOptions; }
		}

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			// A direct cast, so an argument of another type throws InvalidCastException.
			Options = (ITextBlockArgument)_argumentFactory.CreateArgumentFromReader(this, reader);
		}
	}
}
