/*
 * Creates arguments either empty for a given ArgumentType or read straight from a stream under a
 * loading parent.
 */
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IArgumentFactory
    {
        IArgument CreateArgumentFor(ArgumentType argumentType);

        IArgument CreateArgumentFromReader(IDocumentElement<IBlock> loadingParent, IStreamReader reader);
    }
}
