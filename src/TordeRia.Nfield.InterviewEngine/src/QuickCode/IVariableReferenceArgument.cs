/*
 * A variable reference by int index, with a settable array index argument. LoadArrayIndex reads
 * that index from a raw Stream with argument and block factories and returns a reference.
 */
using System;
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IVariableReferenceArgument : IArgument
    {
        int Index { get; }
        IArgument ArrayIndex { get; set; }
        IVariableReferenceArgument LoadArrayIndex(IDocumentElement<IBlock> loadingParent, System.IO.Stream reader, IArgumentFactory argumentFactory, IBlockFactory blockFactory);
    }
}
