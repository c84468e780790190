/*
 * Holds one row of external data as short-name/value pairs, marked for protobuf and runtime
 * serialization; a new row starts with an empty list rather than null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    [ProtoContract(AsReferenceDefault = true)]
    [System.Serializable]
    public class ExternalDataRow
    {
        public ExternalDataRow()
        {
            Data = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Contains the short name and value.
        /// </summary>
        [ProtoMember(1)]
        public IEnumerable<KeyValuePair<string, string>> Data { get; set; }
    }
}
