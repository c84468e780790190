/*
 * Reads a save instruction. When its contents are read, it records the enclosing element, the
 * nearest question and form-item ancestors, and a variable reference. If the referenced variable
 * is an array, the array index is read straight after the reference.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.Save)]
	internal class SaveBlock : BlockBase, ISaveBlock
	{
		private readonly IArgumentFactory _argumentFactory;

		public SaveBlock(IDocument<IBlock> document, IArgumentFactory argumentFactory) : base(document)
		{
			Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

			_argumentFactory = argumentFactory;
		}

		public override BlockType BlockType
		{
			get { return BlockType.Save; }
		}

		public IBlock Source { get; private set; }

		public IQuestionBlock Question { get; private set; }

		public IFormItemBlock FormItem { get; private set; }

		public IVariableReferenceArgument VariableReference { get; private set; }

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			this.Source = Parent.Element;
			// Either ancestor lookup may give null when the save is not nested in a question or
			// form item.
			this.Question = this.FindTypedParent<IQuestionBlock>();
			this.FormItem = this.FindTypedParent<IFormItemBlock>();
			// The cast throws if the factory returns any other argument type. LoadArrayIndex must
			// run immediately, because an array index, when present, is the next item in the
			// stream.
			this.VariableReference =
				((IVariableReferenceArgument)_argumentFactory.CreateArgumentFromReader(this, reader)).LoadArrayIndex(this, reader);
		}
	}
}
