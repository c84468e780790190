/*
 * Declares a holder of a settable rendering directive and its key and value options.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.Builders
{
    internal interface IRenderingDirectivesContainer
    {
        string Directive { get; set; }

        IEnumerable<KeyValuePair<string, string>> Options { get; set; }
    }
}
