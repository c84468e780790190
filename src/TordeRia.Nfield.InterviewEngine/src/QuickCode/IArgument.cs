/*
 * Typed argument that loads itself from a stream, given its parent document element plus block and
 * argument factories.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IArgument
    {
        ArgumentType ArgumentType { get; }

        void LoadFrom(StructuredDocuments.IDocumentElement<IBlock> loadingParent,
            System.IO.Stream reader,
            IBlockFactory blockFactory,
            IArgumentFactory argumentFactory);
    }
}
