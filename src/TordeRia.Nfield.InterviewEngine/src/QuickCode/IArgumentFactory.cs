/*
 * Produces arguments either from an ArgumentType alone or by reading one from a stream under a
 * parent element.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IArgumentFactory
    {
        IArgument CreateArgumentFor(ArgumentType argumentType);

        IArgument CreateArgumentFromReader(StructuredDocuments.IDocumentElement<IBlock> loadingParent,
            System.IO.Stream reader,
            IBlockFactory blockFactory);
    }
}
