using System;
using JetBrains.Annotations;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine
{    
    /// <summary>
    /// AsReferenceDefault makes protobuf-net keep object identity, so a shared Answer is serialized
    /// once and referenced elsewhere.
    /// </summary>
    [PublicAPI]
    [Serializable]
    [ProtoContract(AsReferenceDefault = true)]
    public class Answer
    {
        /// <summary>
        /// Tag used for ordering and identifying this object if it has been changed, e.g filtered.
        /// </summary>
        [ProtoMember(1)]
        public string AnswerId { get; set; }

        /// <summary>Answer text.
        /// May contain embedded tags (&lsquo;tag replacement&rsquo; within answer texts):
        /// </summary>
        [ProtoMember(2)]
        public string Value { get; set; }
    }
}
