/*
 * Loads a quick-code stream into a document of blocks. It reads the header, jumps to the
 * variable-table position the header gives, reads the table, then returns and reads the new block.
 * Every remaining block is then read under that new block until the stream ends. Last, the new
 * block rearranges its children, and the positions of three known variables are recorded. The
 * table must be loaded first, because variable references look it up while they are being read.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
	using System.Collections.Generic;
	using System.IO;
	using TordeRia.DependencyInjection;
	using TordeRia.Nfield.StructuredDocuments;

	[Binding(typeof(IQuestionnaire))]
	public class Questionnaire : DocumentBase<IBlock>, IQuestionnaire
	{
		private readonly IBlockFactory _blockFactory;

		public Questionnaire(IBlockFactory blockFactory)
		{
			Ensure.ArgumentNotNull(blockFactory, "blockFactory");

			_blockFactory = blockFactory;
			// -1 means not found. SearchVariableIndexes overwrites an index only when a matching
			// variable exists.
			LanguageVariableIndex = -1;
			SystemLanguageVariableIndex = -1;
			SystemIsTestVariableIndex = -1;
		}

		public void LoadFrom(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			var headerBlock = _blockFactory.CreateBlockFromReader(this, this, reader) as IHeaderBlock;

			if (headerBlock == null)
			{
				throw new InvalidDataException("Header block not found in quick code");
			}

			// The variable table sits elsewhere in the stream, so the position is saved here and
			// restored to carry on right after the header.
			long currentPosition = reader.Position;
			reader.Position = headerBlock.VariableTablePosition;

			var variableTableBlock = _blockFactory.CreateBlockFromReader(this, this, reader) as IVariableTableBlock;
			if (variableTableBlock == null)
			{
				throw new InvalidDataException("Variable table not found in quick code");
			}

			VariableTable = variableTableBlock.Variables;

			reader.Position = currentPosition;
			var newBlock = _blockFactory.CreateBlockFromReader(this, this, reader) as INewBlock;
			if (newBlock == null)
			{
				throw new InvalidDataException("New block not found in quick code");
			}

			// The parent stays the new block for every block this loop reads.
			IDocumentElement<IBlock> loadingParent = newBlock;
			while (!reader.IsAtEndOfStream)
			{
				IBlock theNextBlock = _blockFactory.CreateBlockFromReader(this, loadingParent, reader);
				if (theNextBlock.BlockType == BlockType.VariableTable)
				{
					// the variable table is totally irrelevant, as it's a duplicate of the top variable table that was read before
					RemoveDocumentElement(theNextBlock);
				}
			}

			// Runs only once every block exists; the index search then works on the table loaded
			// earlier.
			newBlock.RearrangeBlocks();
			SearchVariableIndexes();
		}

		/// <summary>
		/// Walks the table once, and the last match wins if a name repeats. TTLanguage matches
		/// ignoring case and needs the sample-data flag. LANGUAGE and _ISTEST match case exactly
		/// and need the predefined flag. Example: a table of [A, predefined LANGUAGE, sample-data
		/// ttlanguage] gives SystemLanguageVariableIndex 1 and LanguageVariableIndex 2.
		/// </summary>
		internal void SearchVariableIndexes()
		{
			int i = 0;

			foreach (var theVariable in VariableTable)
			{
				if (theVariable.IsSampleData && theVariable.Name.Equals("TTLanguage", System.StringComparison.OrdinalIgnoreCase))
				{
					LanguageVariableIndex = i;
				}

				if (theVariable.IsPredefined)
				{
					if (theVariable.Name.Equals("LANGUAGE", System.StringComparison.Ordinal))
					{
						SystemLanguageVariableIndex = i;
					}
					if (theVariable.Name.Equals("_ISTEST", System.StringComparison.Ordinal))
					{
						SystemIsTestVariableIndex = i;
					}
				}

				i++;
			}
		}

		public IList<IVariableDefinition> VariableTable { get; internal set; }
		public int LanguageVariableIndex { get; private set; }
		public int SystemLanguageVariableIndex { get; private set; }
		public int SystemIsTestVariableIndex { get; private set; }

		/// <summary>
		/// This document always has an empty name.
		/// </summary>
		public override string Name
		{
			get { return string.Empty; }
		}
	}
}
