/*
 * Running-timer state whose Value is the underlying stopwatch's elapsed time plus an offset;
 * setting Value restarts the stopwatch from that offset. The offset itself is not serialized.
 * Instead, the value is saved as a start time, now minus Value in seconds, and on deserialization
 * it is rebuilt as the seconds since that start, so time keeps running while the state is stored.
 * History and CurrentIndex hold the item history for IHistoryItemState.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class Stopwatch3State : IState, IHistoryItemState<double>
    {
        private readonly IStopwatch _stopwatch;
        private double _offset;

        internal Stopwatch3State() : this(ProtobufDeserializationStatic.Resolver)
        {
        }

        public Stopwatch3State(IDependencyResolver dependencyResolver)
        {
            _stopwatch = dependencyResolver.Resolve<IStopwatch>();
            History = new List<double>();
        }

        [ProtoMember(1)]
        public IList<double> History { get; set; }
        [ProtoMember(2)]
        public int CurrentIndex { get; set; }
        [ProtoMember(3)]
        public DateTimeHolder CurrentStart { get; set; }

        public double Value
        {
            get => _stopwatch.Elapsed + _offset;
            set
            {
                _stopwatch.Restart();
                _offset = value;
            }
        }

        [ProtoBeforeSerialization]
        public void BeforeSerialization()
        {
            // Example: with Value 90 when saved at time T, T − 90 s is stored; restored 300 s
            // later, Value becomes 390.
            CurrentStart = new DateTimeHolder { Value = DateTime.UtcNow - TimeSpan.FromSeconds(Value) };
        }

        [ProtoAfterDeserialization]
        public void AfterDeserialization()
        {
            Value = (DateTime.UtcNow - CurrentStart.Value).TotalSeconds;
        }
    }
}
