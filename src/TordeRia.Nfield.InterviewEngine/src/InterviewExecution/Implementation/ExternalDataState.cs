using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    /// <summary>
    /// The external data fetched during the interview and the read position in it, so going back
    /// and resuming give the same data again.
    /// </summary>
    [ProtoContract(AsReferenceDefault = true)]
    internal class ExternalDataState : IState
    {
        public ExternalDataState()
        {
            History = new List<ExternalData>();
        }

        [ProtoMember(1)]
        public IList<ExternalData> History { get; set; }

        [ProtoMember(2)]
        public int CurrentIndex { get; set; }
    }
}
