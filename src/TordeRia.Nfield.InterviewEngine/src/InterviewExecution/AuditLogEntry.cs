/*
 * Serializable record of one audit log action: the interview, its order in the sequence, the
 * question and navigation action, elapsed time, question type and variable, action time and
 * versions.
 */
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    using System;

    /// <summary>
    /// AuditLogEntry Model Class
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    [Serializable]
    public class AuditLogEntry
    {
        /// <summary>
        /// The ProtoMember numbers 1 to 9 identify the fields in serialized data, so changing or
        /// reusing a number breaks reading data written before.
        /// </summary>
        [ProtoMember(1)]
        public string InterviewId { get; set; }

        [ProtoMember(2)]
        public int SequentialOrder { get; set; }

        [ProtoMember(3)]
        public string QuestionId { get; set; }

        [ProtoMember(4)]
        public string NavigationAction { get; set; }

        [ProtoMember(5)]
        public double ElapsedTime { get; set; }

        [ProtoMember(6)]
        public string QuestionType { get; set; }

        [ProtoMember(7)]
        public string QuestionVariable { get; set; }

        [ProtoMember(8)]
        public string ActionDateTime { get; set; }

        [ProtoMember(9)]
        public string Versions { get; set; }
    }
}
