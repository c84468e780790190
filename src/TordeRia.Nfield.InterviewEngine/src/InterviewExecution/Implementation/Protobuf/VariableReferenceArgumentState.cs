/*
 * Serializable snapshot of a variable-reference argument. It copies the Index and ArrayIndex of
 * any IVariableReferenceArgument into protobuf members and reports itself as a Variable argument.
 * It refuses stream-based loading.
 */
using System;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.Helpers;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    using TordeRia.Nfield.StructuredDocuments;
    using System.IO;

    [ProtoContract]
    internal class VariableReferenceArgumentState : ArgumentStateBase, IVariableReferenceArgument
    {
        /// <summary>
        /// Parameterless constructor used when protobuf-net creates the object before filling its
        /// members.
        /// </summary>
        public VariableReferenceArgumentState()
        {
        }

        public VariableReferenceArgumentState(IVariableReferenceArgument source)
        {
            Ensure.ArgumentNotNull(source, "source");
            Index = source.Index;
            // The ArrayIndex argument object is referenced, not cloned.
            ArrayIndex = source.ArrayIndex;
        }

        [ProtoMember(1)]
        public int Index { get; set; }


        [ProtoMember(2)]
        public IArgument ArrayIndex { get; set; }

        /// <summary>
        /// Returns the <see cref="ArgumentType"/> of this argument.
        /// </summary>
        public override ArgumentType ArgumentType
        {
            get { return ArgumentType.Variable; }
        }

        public IVariableReferenceArgument LoadArrayIndex(IDocumentElement<IBlock> loadingParent, Stream reader, IArgumentFactory argumentFactory, IBlockFactory blockFactory)
        {
            // Loading from a stream is not supported on this state type; every call throws.
            throw new LoadOverloadsNotSupportedException();
        }
    }
}
