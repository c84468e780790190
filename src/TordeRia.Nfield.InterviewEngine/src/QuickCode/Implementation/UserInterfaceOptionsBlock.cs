/*
 * Reads rendering options for an input item as one text-block argument, passing the block factory
 * on so the argument can build its nested block. The cast throws if any other argument type
 * arrives.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.UserInterfaceOptions)]
	internal sealed class UserInterfaceOptionsBlock : CompoundBlockBase, IUserInterfaceOptionsBlock
	{

		public ITextBlockArgument Options { get; private set; }

		public override BlockType BlockType
		{
			get { return BlockType.UserInterfaceOptions; }
		}

		public InputItemConstraintType ConstraintType
		{
			get { return InputItemConstraintType.RenderingOptions; }
		}

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Options = (ITextBlockArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
		}
	}
}
