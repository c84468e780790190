/*
 * Builds the answer field of a multiple-response block from the stream and links the block to its
 * parent question block. Position, length and options come from the field argument, with order of
 * mentions always added. The fraction comes from an optional digits argument, or else from the
 * parent question's field length.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.ComponentModel.Design;
	using System.Globalization;
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Extensions;

	using IQuestionBlock = TordeRia.Nfield.InterviewEngine.QuickCode.IQuestionBlock;

	[BlockDefinition(BlockType.Multi)]
	internal class MultiBlock : BlockBase, IMultiBlock
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Multi;
			}
		}

		public IField Field { get; set; }

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			// An empty stream leaves Field null and the parent question unlinked.
			if (reader.IsAtEndOfStream())
			{
				// The version of /NETIN does not write anything to the stream
				return;
			}

			// Get original question field:
			IFieldArgument originalField = (IFieldArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

			IIntegerArgument digits = null;

			if (!reader.IsAtEndOfStream())
			{
				digits = (IIntegerArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
			}

			IQuestionBlock original = this.Parent as IQuestionBlock;

			// Fraction example: with no digits argument and a parent field length of 12, the text
			// "12" has 2 characters, so Fraction is 2; with no parent question either, it is 1.
			this.Field = new Field
			{
				Fraction = digits?.Value ??
				           original?.Field?.Length.ToString(CultureInfo.InvariantCulture).Length ?? 1,
				Length = originalField.Field.Length,
				Options = originalField.Field.Options | FieldOptions.UseOrderOfMentions,
				Position = originalField.Field.Position
			};

			if (original != null)
			{
				original.MultiBlock = this;
			}
		}
	}
}
