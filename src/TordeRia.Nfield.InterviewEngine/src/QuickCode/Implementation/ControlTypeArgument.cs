/*
 * Argument holding a control type, read from the stream as a 16-bit number.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.ControlType)]
    internal class ControlTypeArgument : IControlTypeArgument
    {
        public ControlType ControlType { get; set; }

        public ArgumentType ArgumentType
        {
            get { return ArgumentType.ControlType; }
        }

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // The stored number is shifted up by one before the enum cast, so a stored 0 becomes
            // (ControlType)1. The sum is computed as an int, so 32767 gives 32768 without
            // wrapping.
            this.ControlType = (ControlType)(reader.ReadInt16() + 1);
        }
    }
}
