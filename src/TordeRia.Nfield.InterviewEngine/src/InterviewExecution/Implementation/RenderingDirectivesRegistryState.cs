/*
 * Serialized rendering state: the directive per question type and the global UI options, both
 * starting empty.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class RenderingDirectivesRegistryState : IState
    {
        public RenderingDirectivesRegistryState()
        {
            RegisteredDirectives = new Dictionary<QuickCodeQuestionType, string>();
            GlobalOptions = new List<UIOption>();
        }

        [ProtoMember(1)]
        public IDictionary<QuickCodeQuestionType, string> RegisteredDirectives { get; set; }

        /// <summary>
        /// Replaced as a whole by SetGlobalOptions rather than edited in place.
        /// </summary>
        [ProtoMember(2)]
        public IEnumerable<UIOption> GlobalOptions { get; set; }
    }
}
