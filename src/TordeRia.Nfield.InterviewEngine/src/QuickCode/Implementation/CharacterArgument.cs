/*
 * Argument holding one character, stored in the stream as a 16-bit value.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.Character)]
    internal class CharacterArgument : ICharacterArgument
    {
        public char Character { get; private set; }

        public ArgumentType ArgumentType => ArgumentType.Character;

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            Character = (char)reader.ReadInt16();
        }
    }
}
