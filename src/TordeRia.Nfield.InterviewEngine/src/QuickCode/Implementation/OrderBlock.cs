namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.IO;

	using TordeRia.Nfield.InterviewEngine.Helpers;

	/// <summary>
	/// The order enunciator specifies the order the response alternatives in a static question
	/// are to be presented in:
	/// 
	/// "{01<question reference>[<order reference>]}"
	/// 
	/// The question reference follows the normal rules of QuickCode, that is, it can be a literal
	/// question number or an expression (or a variable explicitly containing a question number).
	/// 
	/// Normally, the order is specified using positional brackets "{01<question ref>}" which specifies
	/// the order from an array stored in the fields of the current case (for that particular question).
	/// As the data reed function will typically generate one array for each question, but with different
	/// array names (QRT1A00, QRT1B00, QRT1C00) the general way to specify that a question's order is
	/// copied from one of these arrays is:
	/// 
	/// "{0qt1<prefix>}{0arr00<question ref>}{c<question ref>}"
	/// 
	/// A preceding question may use a RESPONSE ORDER statement to check its own response order.
	/// To access the response order use one of the following two enunciator combinations:
	/// 
	/// "{01<question ref>{0cR<question ref>}"		checks its own response order
	/// "{01<question ref>{0cI<question ref>}"		checks the inverse response order
	/// </summary>
	[BlockDefinition(BlockType.Order)]
	internal class OrderBlock : BlockBase, IOrderBlock
	{
		public override BlockType BlockType
		{
			get
			{
				return BlockType.Order;
			}
		}

		public IArgument VariableOrQuestion { get; private set; }

		public OrderReferenceType OrderReferenceType { get; private set; }

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			this.VariableOrQuestion = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);

			// OrderFromArray is the default; only a question number or id reference is followed by
			// an order character.
			this.OrderReferenceType = OrderReferenceType.OrderFromArray;
			//order block is complete at this time
			if ((this.VariableOrQuestion.ArgumentType == ArgumentType.QuestionNumber) || ((this.VariableOrQuestion.ArgumentType == ArgumentType.Id)))
			{
				//response order from the question
				ICharacterArgument type = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as ICharacterArgument; // Order reference
				// Any character other than 'R' gives Inverse; a non-character argument makes type
				// null and throws here.
				this.OrderReferenceType = (type.Character == 'R') ? OrderReferenceType.Response : OrderReferenceType.Inverse;
			}
		}
	}
}
