/*
 * Reads variable definitions one after another through the variable factory until the stream ends,
 * keeping them in stream order. Questionnaire uses this list as its variable table, so each
 * definition's position is the index that variable references use.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.Collections.Generic;

	using System.IO;
	using TordeRia.Nfield.InterviewEngine.Extensions;
	using TordeRia.Nfield.InterviewEngine.Helpers;
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.VariableTable)]
	internal class VariableTableBlock : BlockBase, IVariableTableBlock
	{
		private readonly IList<IVariableDefinition> _variables = new List<IVariableDefinition>();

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

		protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			// An empty block gives an empty list.
			while (!reader.IsAtEndOfStream())
			{
				var theVariableDefinition = variableFactory.ReadFromStream(reader);
				_variables.Add(theVariableDefinition);
			}
		}
	}
}
