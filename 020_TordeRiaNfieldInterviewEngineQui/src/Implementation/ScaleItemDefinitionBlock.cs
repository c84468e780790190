/*
 * Reads a scale definition as two integer arguments, item count first and then spacing, and
 * reports itself as a scale-definition constraint. Inside a language block nothing is read, so
 * both properties stay null.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.ScaleItem)]
	internal sealed class ScaleItemDefinitionBlock : BlockBase, IScaleItemDefinitionBlock
	{
		private readonly IArgumentFactory _argumentFactory;

		public ScaleItemDefinitionBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory) : base(document)
		{
			Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

			_argumentFactory = argumentFactory;
		}

		public IIntegerArgument NumberOfItems { get; private set; }

		public IIntegerArgument ItemSpacing { get; private set; }

		public override BlockType BlockType
		{
			get { return BlockType.ScaleItem; }
		}

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");
			if (FindTypedParent<ILanguageBlock>() != null)
			{
				//we don't support this
				return;
			}

			// The as-casts give null instead of throwing when a non-integer argument arrives, so
			// callers must allow either property to be null.
			NumberOfItems = _argumentFactory.CreateArgumentFromReader(this, reader) as IIntegerArgument;
			ItemSpacing = _argumentFactory.CreateArgumentFromReader(this, reader) as IIntegerArgument;
		}

		public InputItemConstraintType ConstraintType
		{
			get { return InputItemConstraintType.ScaleDefinition; }
		}
	}
}
