/*
 * Reads a named subroutine: a text argument holding the name, a second argument that is read and
 * discarded, then its inner blocks. After that it registers itself with the nearest enclosing new
 * block. NextOrder hands out 1, 2, 3 and so on, one number per read.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.Subroutine)]
	internal class SubroutineBlock : CompoundBlockBase, ISubroutineBlock
	{
		private readonly IArgumentFactory _argumentFactory;
		private int _currentOrder;

		public SubroutineBlock(IDocument<IBlock> document, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
			: base(document, blockFactory)
		{
			Ensure.ArgumentNotNull(argumentFactory, "argumentFactory");

			_argumentFactory = argumentFactory;
		}

		public override BlockType BlockType
		{
			get { return BlockType.Subroutine; }
		}

		public string SubroutineName { get; internal set; }

		/// <summary>
		/// Pre-increment makes the first read return 1. Every read advances the counter, so read it
		/// once per use.
		/// </summary>
		public int NextOrder { get { return ++_currentOrder; } }

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			var subroutineName = _argumentFactory.CreateArgumentFromReader(this, reader) as ITextArgument;
			if (subroutineName == null)
			{
				throw new InvalidDataException("Invalid argument type");
			}

			SubroutineName = subroutineName.Text;
			// Read only to move the stream past it; its value is not kept.
			Unused.Parameter(_argumentFactory.CreateArgumentFromReader(this, reader));

			ReadInnerBlocks(reader);
			// Registration comes after the inner blocks are read, so the new block receives a
			// complete subroutine. Without a new-block ancestor the subroutine is not registered
			// at all.
			RegisterWithNewBlock();
		}

		private void RegisterWithNewBlock()
		{
			var theNewBlock = FindTypedParent<INewBlock>();

			if (theNewBlock == null) return;
			theNewBlock.AddSubroutine(this);
		}
	}
}
