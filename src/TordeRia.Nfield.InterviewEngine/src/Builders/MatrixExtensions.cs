/*
 * Holds a matrix flag together with a rendering directive and its key-value options.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal class MatrixExtensions : IRenderingDirectivesContainer
    {
        public bool ContainsMatrix { get; set; }

        public string Directive { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Options { get; set; }
    }
}
