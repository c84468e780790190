/*
 * A variable reference read as an int index into the questionnaire's variable table.
 * LoadArrayIndex runs after LoadFrom and reads one more argument as the array index, but only when
 * the referenced variable has a positive ArrayLength.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.Globalization;
	using System.IO;
	using TordeRia.Nfield.InterviewEngine.Extensions;
	using TordeRia.Nfield.InterviewEngine.Helpers;

	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[ArgumentDefinition(ArgumentType.Variable)]
	internal class VariableReferenceArgument : IVariableReferenceArgument
	{
		public ArgumentType ArgumentType
		{
			get { return ArgumentType.Variable; }
		}

		public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
		{
			Ensure.ArgumentNotNull(reader, "reader");
			Index = reader.ReadInt32();
		}

		public int Index { get; private set; }

		public IArgument ArrayIndex { get; set; }

		public IVariableReferenceArgument LoadArrayIndex(IDocumentElement<IBlock> loadingParent, Stream reader, IArgumentFactory argumentFactory, IBlockFactory blockFactory)
		{
			Ensure.ArgumentNotNull(loadingParent, "loadingParent");
			// The document must be a questionnaire whose table is already loaded.
			// Questionnaire.LoadFrom arranges this by reading the table before any other block.
			var theVariableTable = (loadingParent.Document as IQuestionnaire).VariableTable;
			if (theVariableTable == null)
			{
				throw new System.InvalidOperationException("variable table not found");
			}

			var referencedVariable = theVariableTable[Index];
			// This check catches only a null entry, and its message carries the index that was
			// read.
			if (referencedVariable == null)
			{
				throw new System.InvalidOperationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"Could not read variable at index {0}",
						Index));
			}

			// For a non-array variable ArrayIndex is left untouched and no bytes are read.
			if (referencedVariable.ArrayLength > 0)
			{
				ArrayIndex = argumentFactory.CreateArgumentFromReader(loadingParent, reader, blockFactory);
			}

			// Returns itself so the call can chain onto the factory result, as SaveBlock does.
			return this;
		}
	}
}
