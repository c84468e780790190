/*
 * Block built on IDocumentElement: type, line number, loading from a stream with three factories,
 * a settable execution id, whitespace and expense flags, and first-child and next-sibling links.
 */
using System.IO;
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IBlock : IDocumentElement<IBlock>
    {
        BlockType BlockType { get; }

        int LineNumber { get; }

        void LoadFrom(Stream reader,
            IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory);

        long ExecutionId { get; set; }

        bool IsWhiteSpace { get; }

        bool IsExpensive { get; }

        IBlock FirstChildElement { get; }

        IBlock NextSiblingElement { get; }
    }
}
