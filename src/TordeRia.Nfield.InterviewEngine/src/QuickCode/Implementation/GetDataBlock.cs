/*
 * Block model for a get-data statement that reads its arguments from a stream. First comes the
 * result variable reference with its array index. Then any number of variable references follow as
 * output variables, ending at the first text argument, which becomes the query. It reports
 * BlockType.GetData and marks itself expensive.
 */
using System.Collections.Generic;
using System.IO;
using TordeRia.Nfield.InterviewEngine.QuickCode.Extensions;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	[BlockDefinition(BlockType.GetData)]
	internal sealed class GetDataBlock : CompoundBlockBase, IGetDataBlock
	{
		public GetDataBlock()
		{
			// Variables starts empty so a block with no output variables still has a usable list.
			this.Variables = new List<IVariableReferenceArgument>();
		}

		public override BlockType BlockType
		{
			get
			{
				return BlockType.GetData;
			}
		}

		public override bool IsExpensive
		{
			get
			{
				return true;
			}
		}

		public IVariableReferenceArgument Result { get; private set; }
		public IList<IVariableReferenceArgument> Variables { get; private set; }
		public ITextBlockArgument Query { get; private set; }

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			// A non-variable first argument makes the cast throw InvalidCastException. A null
			// argument leaves Result null, and the array index is then skipped.
			this.Result = (IVariableReferenceArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
			this.Result?.LoadArrayIndex(this, reader, argumentFactory, blockFactory);

			// The loop stops at the first text argument. Each variable reference read before it is
			// appended to Variables in stream order.
			while (this.Query == null)
			{
				var argument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

				var variableArgument = argument as IVariableReferenceArgument;

				if (variableArgument != null)
				{
					this.Variables.Add(variableArgument);
					continue;
				}
				var textArgument = argument as ITextBlockArgument;

				if (textArgument == null)
				{
					// Any argument that is neither a variable reference nor text aborts reading
					// the block.
					throw new InvalidDataException("Expected variable argument or text argument");
				}
				this.Query = textArgument;
			}
		}
	}
}
