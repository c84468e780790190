/*
 * Argument holding a transpose type, read as a 16-bit integer. The enum cast keeps any value,
 * including ones TransposeType does not define.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.TransposeType)]
    internal class TransposeTypeArgument : ITransposeTypeArgument
    {
        #region ITransposeTypeArgument Members

        public TransposeType TransposeType { get; private set; }

        #endregion
        #region IArgument Members

        public ArgumentType ArgumentType
        {
            get
            {
                return ArgumentType.TransposeType;
            }
        }

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            TransposeType = (TransposeType)reader.ReadInt16();
        }

        #endregion
    }
}
