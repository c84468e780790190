/*
 * A singleton adapter from file operations to the static File methods, plus file-name sanitizing.
 * Only Exists and RemoveIllegalFileNameCharacters belong to IFileHelper. The other members are
 * reachable only through the concrete internal class.
 */
using System.IO;
using System.Text.RegularExpressions;
using TordeRia.DependencyInjection;

namespace TordeRia.IO
{
    [Binding(typeof(IFileHelper), Behavior = BindingBehavior.Singleton)]
    internal class FileHelper:  IFileHelper
    {
        /// <summary>
        /// The character class matches backslash, slash, colon, asterisk, question mark, double
        /// quote, angle brackets, pipe and tab.
        /// </summary>
        private const string InvalidCapiFileNameCharactersExpression = "[\\\\/:*?\"<>|\\t]";
            
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        public void Move(string sourceFileName, string destinationFileName)
        {
            File.Move(sourceFileName, destinationFileName);
        }

        public FileStream OpenWrite(string fileName)
        {
            return File.OpenWrite(fileName);
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        /// <summary>
        /// Each match becomes an underscore, one for one. For example, "a/b:c?.txt" becomes
        /// "a_b_c_.txt".
        /// </summary>
        public string RemoveIllegalFileNameCharacters(string fileName)
        {
            // Null or empty input is returned unchanged instead of reaching the regex.
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            // A new Regex is built on every call.
            var regex = new Regex(InvalidCapiFileNameCharactersExpression);
            return regex.Replace(fileName, "_");
        }
    }
}
