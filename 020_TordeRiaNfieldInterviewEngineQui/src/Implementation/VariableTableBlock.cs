namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.Collections.Generic;

	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	/// <summary>
	/// Reads variable definitions until the end of this block's stream; their order is the index
	/// used by variable references.
	/// </summary>
	[BlockDefinition(BlockType.VariableTable)]
	internal class VariableTableBlock : BlockBase, IVariableTableBlock
	{
		private readonly IVariableFactory _variableFactory;
		private readonly IList<IVariableDefinition> _variables = new List<IVariableDefinition>();

		public VariableTableBlock(IDocument<IBlock> document, IVariableFactory variableFactory) : base(document)
		{
			Ensure.ArgumentNotNull(variableFactory, "variableFactory");

			_variableFactory = variableFactory;
		}

		public override BlockType BlockType
		{
			get { return BlockType.VariableTable; }
		}

		public IList<IVariableDefinition> Variables 
		{
			get
			{
				return _variables;
			}
		}

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			while (!reader.IsAtEndOfStream)
			{
				var theVariableDefinition = _variableFactory.ReadFromStream(reader);
				_variables.Add(theVariableDefinition);
			}
		}
	}
}
