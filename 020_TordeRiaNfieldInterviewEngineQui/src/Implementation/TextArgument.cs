/*
 * A text argument holding one Unicode string from the stream. The parameterless constructor leaves
 * Text null until LoadFrom runs, and LoadFrom ignores the element parameter.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using TordeRia.Nfield.InterviewEngine.QuickCode;
	using TordeRia.Nfield.StructuredDocuments;

	[ArgumentDefinition(ArgumentType.Text)]
	internal class TextArgument : ITextArgument
	{
		public TextArgument() : this(null)
		{ 
		}
		public TextArgument(string text)
		{
			Text = text;
		}
		public string Text { get; private set; }

		public ArgumentType ArgumentType
		{
			get
			{
				return ArgumentType.Text;
			}
		}

		public void LoadFrom(IDocumentElement<IBlock> documentElement, System.IO.IStreamReader reader)
		{
			Ensure.ArgumentNotNull(reader, "reader");

			Text = reader.ReadUnicodeString();
		}
	}
}
