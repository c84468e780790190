/*
 * Reads a table of text styles as consecutive records until the stream ends: id, point size,
 * font-style byte, foreground and background colors, and a Unicode font name.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.Collections.Generic;
	using System.Globalization;

	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[BlockDefinition(BlockType.TextStyles)]
	internal sealed class StylesBlock : BlockBase, IStylesBlock
	{
		/// <summary>
		/// Filled only by ReadBlockContents; Styles exposes it as a plain enumerable.
		/// </summary>
		internal readonly IList<Style> _styles = new List<Style>();
		public StylesBlock(IDocument<IBlock> document) : base(document)
		{
		}

		public override BlockType BlockType
		{
			get { return BlockType.TextStyles; }
		}

		public IEnumerable<Style> Styles
		{
			get { return _styles; }
		}

		protected override void ReadBlockContents(System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			while (!reader.IsAtEndOfStream)
			{
				// Object-initializer assignments run in written order, so the order of these
				// fields must match the byte order in the stream.
				var theStyle =
					new Style
					{
						StyleId = reader.ReadInt32().ToString(CultureInfo.InvariantCulture),
						FontSizeInPoints = reader.ReadInt32(),
						FontStyle = (FontStyles)reader.ReadByte(),
						ForegroundColor = ReadColor(reader),
						BackgroundColor = ReadColor(reader),
						FontName = reader.ReadUnicodeString()
					};
				_styles.Add(theStyle);
			}
		}

		/// <summary>
		/// Packs four bytes into an ARGB int: red, green, blue, then a flag byte. Example: bytes
		/// 0x10, 0x20, 0x30, 0x00 give 0xFF102030. A flag of 0x80 gives 0 instead.
		/// </summary>
		private static int ReadColor(System.IO.IStreamReader reader)
		{
			byte red = reader.ReadByte();
			byte green = reader.ReadByte();
			byte blue = reader.ReadByte();

			bool isInverted = reader.ReadByte() == 0x80;
			if (isInverted)
			{
				return 0x00000000;
			}

			return unchecked((int)0xFF000000) | red << 16 | green << 8 | blue;
		}
	}
}
