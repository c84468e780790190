/*
 * An argument that reports its ArgumentType and loads its own content from a stream reader, given
 * the element it loads under.
 */
using TordeRia.Nfield.StructuredDocuments;
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IArgument
    {

        ArgumentType ArgumentType
        {
            get;
        }

        void LoadFrom(IDocumentElement<IBlock> loadingParent, IStreamReader reader);
    }
}
