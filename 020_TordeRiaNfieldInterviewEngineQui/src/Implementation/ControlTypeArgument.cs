/*
 * Argument of type ControlType that holds one control type value read from the stream.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    [ArgumentDefinition(ArgumentType.ControlType)]
    internal class ControlTypeArgument : IControlTypeArgument
    {
        #region IControlTypeArgument Members

        public ControlType ControlType { get; private set; }

        #endregion

        #region IArgument Members

        public ArgumentType ArgumentType
        {
            get
            {
                return ArgumentType.ControlType;
            }
        }
        

        public void LoadFrom(IDocumentElement<IBlock> loadingParent, IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");
            // The value is stored as a 16-bit number one lower than the enum value, so a stored 2
            // becomes ControlType value 3.
            ControlType = (ControlType)(reader.ReadInt16() + 1);
        }

        #endregion
    }
}
