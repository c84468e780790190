/*
 * A file-system abstraction, declared in the System.IO namespace, for existence checks and
 * file-name sanitizing.
 */
namespace System.IO
{
    public interface IFileHelper
    {
        bool Exists(string path);
        string RemoveIllegalFileNameCharacters(string fileName);
    }
}
