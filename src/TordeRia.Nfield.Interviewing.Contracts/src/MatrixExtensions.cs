/*
 * Matrix settings for a screen: whether a matrix is present, a directive string and key-value
 * options.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class MatrixExtensions
    {
        public bool ContainsMatrix { get; set; }
        public string Directive { get; set; }
        public IEnumerable<KeyValuePair<string, string>> Options { get; set; }
    }
}
