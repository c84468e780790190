/*
 * Holds a settable rendering directive string and its key-value option pairs.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IRenderingDirectivesContainer
    {
        string Directive { get; set; }
        IEnumerable<KeyValuePair<string,string>> Options { get; set; }
    }
}
