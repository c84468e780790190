/*
 * Holds a run of literal text, read as one Unicode string after a single header byte. When the
 * preceding style reference is a definition, leading spaces, tabs and one line break are stripped.
 * The same stripping decides whether the block counts as whitespace only.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.SimpleText)]
	internal sealed class SimpleTextBlock : BlockBase, ISimpleTextBlock
	{
		public SimpleTextBlock(IDocument<IBlock> document) : base(document)
		{
		}

		public string Text { get; private set; }

		/// <summary>
		/// Drops exactly one trailing newline, so "ab\n\n" becomes "ab\n".
		/// </summary>
		public void RemoveTrailingLineBreak()
		{
			if (Text.EndsWith("\n", System.StringComparison.OrdinalIgnoreCase))
			{
				Text = Text.Substring(0, Text.Length - 1);
			}
		}

		public override BlockType BlockType
		{
			get { return BlockType.SimpleText; }
		}

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			reader.ReadByte(); //header byte, value unknown

			// The style lookup uses siblings, which are already in place, so it can run before the
			// text is read.
			var styleReferenceBlock = FindStyleReferenceBlock();

			string theText = reader.ReadUnicodeString();

			if (styleReferenceBlock != null && styleReferenceBlock.IsDefinition)
			{
				theText = StripWhiteSpace(theText);
			}

			Text = theText;
		}

		private static string StripWhiteSpace(string text)
		{
			// Example: " \t\nHi" becomes "\nHi" and then "Hi". Only one newline is removed, and a
			// lone "\n" becomes empty.
			text = text.TrimStart(' ', '\t');
			if (text.StartsWith("\n", System.StringComparison.Ordinal))
			{
				text = text.Length > 1 ? text.Substring(1) : string.Empty;
			}

			return text;
		}

		private IStyleReferenceBlock FindStyleReferenceBlock()
		{
			if (PreviousSibling != null)
			{
				// A NullBlock directly before this block is skipped, and the style reference is
				// then looked for one sibling further back. Any other sibling that is not a style
				// reference gives null.
				return !(PreviousSibling is NullBlock) ? PreviousSibling as IStyleReferenceBlock : ((IDocumentElement<IBlock>)PreviousSibling.PreviousSibling) as IStyleReferenceBlock;
			}
			return null;
		}

		protected override bool IsWhitespaceOnly
		{
			get { return string.IsNullOrEmpty(StripWhiteSpace(Text)); }
		}
	}
}
