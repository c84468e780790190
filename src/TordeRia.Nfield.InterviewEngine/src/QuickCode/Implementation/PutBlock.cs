/*
 * Reads an assignment block: a variable reference with its optional array index, then a value
 * expression. When data remains after the value, the value is a question reference followed by a
 * category argument. Both are split into number and id parts and combined into one
 * QuestionCategoryArgument. A value that is a bare id is wrapped as a QuestionNumberArgument that
 * carries that id.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Extensions;
	using TordeRia.Nfield.InterviewEngine.Helpers;

	[BlockDefinition(BlockType.Put)]
	internal class PutBlock : CompoundBlockBase, IPutBlock
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Put;
			}
		}

		public IVariableReferenceArgument VariableReference { get; private set; }

		public IArgument ValueExpression { get; private set; }

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			this.VariableReference = (IVariableReferenceArgument)argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
			// The array index is read right after the reference and before the value, because the
			// stream is read in order.
			this.VariableReference?.LoadArrayIndex(this, reader, argumentFactory, blockFactory);
			this.ValueExpression = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
			if (!reader.IsAtEndOfStream())
			{
				var (questionNumber, questionId) = SplitQuestionReference(this.ValueExpression);
				var categoryArgument = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
				var (categoryReference, categoryReferenceId) = SplitQuestionReference(categoryArgument);
				//category reference specified
				this.ValueExpression = new QuestionCategoryArgument
				{
					QuestionNumber = questionNumber,
					CategoryReference = categoryReference,
					QuestionId = questionId,
					CategoryReferenceId = categoryReferenceId
				};
			}
			if (this.ValueExpression is IIdArgument idArgument)
            {
                this.ValueExpression = new QuestionNumberArgument{ QuestionId = idArgument };
            }
        }
		
		internal static (int questionNumber, IIdArgument questionId) SplitQuestionReference(IArgument argument)
		{
			// IIntegerArgument is tested first, so an argument that matches both patterns gives
			// its integer value, and anything else gives 0. Example: an integer 5 gives (5, null),
			// and a plain id gives (0, id).
			var questionNumber = argument switch { 
				IIntegerArgument i => i.Value, 
				IQuestionNumberArgument q => q.QuestionNumber, 
				_ => 0 };
			var questionId = argument switch { IIdArgument id => id, _ => null };
			return (questionNumber, questionId);
		}
	}
}
