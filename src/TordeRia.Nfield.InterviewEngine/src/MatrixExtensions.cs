/*
 * Holds matrix settings: a presence flag, a directive string and key-value options.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System.Collections.Generic;

    public class MatrixExtensions
    {
        public bool ContainsMatrix { get; set; }
        public string Directive { get; set; }
        public IEnumerable<KeyValuePair<string, string>> Options { get; set; }
    }
}
