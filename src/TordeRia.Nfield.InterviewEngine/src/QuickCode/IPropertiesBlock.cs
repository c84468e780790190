/*
 * Key-value block: value by key, all keys, and a ToString redeclared with new.
 */
using TordeRia.Nfield.StructuredDocuments;

namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IPropertiesBlock : IBlock
    {
        string GetValueByKey(string key);
        string[] GetKeys();
        new string ToString();
    }
}
