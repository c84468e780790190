/*
 * Serializable record of the interview context values that ExecutionContext reads and writes
 * through its State property, so they can be stored and restored with protobuf-net.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class ExecutionContextState : IState
    {
        [ProtoMember(1)]
        public string InterviewerId { get; set; }
        [ProtoMember(2)]
        public string RespondentKey { get; set; }
        [ProtoMember(3)]
        public SurveyLinkType InterviewType { get; set; }
        [ProtoMember(4)]
        public string LastRuntimeId { get; set; }
        /// <summary>
        /// Marked required so the end reason is written even when it is zero, which protobuf-net
        /// would otherwise omit as a default.
        /// </summary>
        [ProtoMember(5, IsRequired = true)]
        public int InterviewEndReason { get; set; }
        [ProtoMember(6)]
        public string TemplateName { get; set; }
        [ProtoMember(7)]
        public string ThemeName { get; set; }
        [ProtoMember(8)]
        public int SecondsFromPreviousContacts { get; set; }
        [ProtoMember(9)]
        public DateTimeHolder InterviewStartTime { get; set; }
        [ProtoMember(10)]
        public IEnumerable<QuickCode.Style> Styles { get; set; }
        /// <summary>
        /// Members 11 to 14 are optional, so stored data without them reads back as null or
        /// default; the tag numbers identify fields in stored data and must stay fixed.
        /// </summary>
        [ProtoMember(11, IsRequired = false)]
        public DateTimeHolder LastActivity { get; set; }
        [ProtoMember(12, IsRequired = false)]
        public DateTimeHolder LastResumeTime { get; set; }
        [ProtoMember(13, IsRequired = false)]
        public string DiagnosticsId { get; set; }
        [ProtoMember(14, IsRequired = false)]
        public TordeRia.Nfield.InterviewEngine.Interfaces.CurrentPageType CurrentPageType { get; set; }
    }
}
