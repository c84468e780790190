/*
 * Holds one question variable string and has no behaviour of its own.
 */
using JetBrains.Annotations;

namespace TordeRia.Nfield.InterviewEngine
{
    [PublicAPI]
    public class DebugExtensions
    {
        public string QuestionVariable { get; set; }
    }
}
