/*
 * Argument holding a plain string. It can be built with text directly, or created empty and filled
 * by LoadFrom, which reads one Unicode string and replaces any existing text.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Text)]
    internal class TextArgument : ITextArgument
    {
        #region Construction

        public TextArgument() : this(null)
        {
        }

        public TextArgument(string text)
        {
            Text = text;        
        }

        #endregion
        #region ITextArgument Members

        public string Text { get; private set; }

        #endregion
        #region IArgument Members

        public ArgumentType ArgumentType
        {
            get
            { 
                return ArgumentType.Text;
            }
        }

        public void LoadFrom(IDocumentElement<IBlock> documentElement, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Read the string
            Text = reader.ReadUnicodeString();
        }

        #endregion
    }
}
