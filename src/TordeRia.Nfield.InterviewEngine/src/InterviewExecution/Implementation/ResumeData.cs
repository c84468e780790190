/*
 * Carries the data an interview is resumed from: answers, random numbers, local dates, stopwatch
 * history, audit log entries, LfqLists, respondent data and recorded request results. It converts
 * this data to and from protobuf bytes. Members that protobuf does not map directly have
 * surrogates: dates go through DateTimeHolder wrappers, and respondent data is stored as a
 * key/value list behind a case-insensitive dictionary view. Deserialize decodes a separate
 * instance and copies its fields into this one. If the bytes are not valid protobuf, it resets the
 * main collections to empty instead. ResumeDataFactory supplies instances from the dependency
 * resolver.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using DependencyInjection;
    using Helpers;
    using ProtoBuf;
    using ProtoBuf.Meta;

    [Serializable]
    [ProtoContract(AsReferenceDefault = true)]
    [Binding(typeof(IResumeData))]
    internal class ResumeData : IResumeData
    {
        /// <summary>
        /// Collection fields start as empty lists, and their setters copy through ToList, so this
        /// instance owns its lists. LocalDateOffsets starts as null.
        /// </summary>
        private IEnumerable<int> _randomNumbers = new List<int>();
        private IEnumerable<DateTime> _localDates = new List<DateTime>();
        private IEnumerable<double> _stopwatch3History = new List<double>();
        private IEnumerable<AuditLogEntry> _auditLogEntries = new List<AuditLogEntry>();
        private IEnumerable<LfqList> _lfqLists = new List<LfqList>();
        private IEnumerable<RequestData> _requestData = new List<RequestData>();
        private IEnumerable<int> _localDateOffsets;
        private int _interviewDuration;
        private SurveyLinkType _interviewType;

        [ProtoMember(1)]
        public List<KeyValuePair<string, InterviewData>> Answers
        {
            get;
            set;
        } = new List<KeyValuePair<string, InterviewData>>();

        [ProtoMember(2)]
        public IEnumerable<int> RandomNumbers
        {
            get => _randomNumbers;
            // ToList throws ArgumentNullException on null, so these setters reject null.
            // RequestData and LocalDateOffsets are the exceptions.
            set => _randomNumbers = value.ToList();
        }

        [ProtoMember(3)]
        public double Stopwatch3
        {
            get;
            set;
        }

        /// <summary>
        /// Not a protobuf member itself; it is written and read through LocalDatesForProtobuf.
        /// </summary>
        public IEnumerable<DateTime> LocalDates
        {
            get => _localDates;
            set => _localDates = value.ToList();
        }

        [ProtoMember(4)]
        public IEnumerable<DateTimeHolder> LocalDatesForProtobuf
        {
            // The cast relies on _localDates holding an IList. This holds because its setters
            // store ToList results and Deserialize assigns either another instance's list or an
            // empty array.
            get => new DateTimeHolderCollection((IList<DateTime>)_localDates);
            set => _localDates = value.Select(v => v.Value).ToList();
        }

        [ProtoMember(5)]
        public IEnumerable<double> Stopwatch3History
        {
            get => _stopwatch3History;
            set => _stopwatch3History = value.ToList();
        }

        [ProtoMember(7)]
        public IEnumerable<AuditLogEntry> AuditLogEntries
        {
            get => _auditLogEntries;
            set => _auditLogEntries = value.ToList();
        }

        [ProtoMember(8)]
        public IEnumerable<LfqList> LfqLists
        {
            get => _lfqLists;
            set => _lfqLists = value.ToList();
        }

        public IEnumerable<KeyValuePair<string, InterviewData>> FutureAnswers
        {
            // A view over Answers; the setter stores a copy of the given sequence.
            get => Answers;
            set => Answers = new List<KeyValuePair<string, InterviewData>>(value);
        }

        [ProtoMember(9)]
        public string LastRuntimeId
        {
            get;
            set;
        }
        public DateTime InterviewStartTime
        {
            get;
            set;
        }

        [ProtoMember(10)]
        public DateTimeHolder InterviewStartTimeForProtobuf
        {
            get => new DateTimeHolder { Value = InterviewStartTime };
            set
            {
                // A null holder leaves the current start time unchanged.
                if (value != null) InterviewStartTime = value.Value;
            }
        }

        [ProtoMember(11)]
        public int InterviewDuration
        {
            get => _interviewDuration;
            set => _interviewDuration = value;
        }

        [ProtoMember(12)]
        public string SurveyId
        {
            get;
            set;
        }

        [ProtoMember(13)]
        public string RespondentKey
        {
            get;
            set;
        }

        [ProtoMember(14)]
        public SurveyLinkType InterviewType
        {
            get => _interviewType;
            set => _interviewType = value;
        }

        /// <summary>
        /// Only this private list is serialized. RespondentData exposes a copy of it, and
        /// SetRespondentData replaces it.
        /// </summary>
        [ProtoMember(15)]
        private List<KeyValuePair<string, string[]>> _respondentData = new List<KeyValuePair<string, string[]>>();

        public IDictionary<string, string[]> RespondentData
        {
            get
            {
                // Each get builds a new case-insensitive dictionary, so edits to it are not
                // stored. Two keys that differ only in case make Add throw ArgumentException.
                var dict = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

                if (_respondentData != null)
                {
                    foreach (var pair in _respondentData)
                    {
                        dict.Add(pair.Key, pair.Value);
                    }
                }

                return dict;
            }
        }

        [ProtoMember(16)]
        public IEnumerable<RequestData> RequestData
        {
            get { return _requestData; }
            // Unlike the other collection setters, null becomes an empty list.
            set { _requestData = value?.ToList() ?? new List<RequestData>(); }
        }

        public IEnumerable<int> LocalDateOffsets
        {
            get => _localDateOffsets;
            set => _localDateOffsets = value?.ToList();
        }

        public void SetRespondentData(IDictionary<string, string[]> data)
        {
            _respondentData = new List<KeyValuePair<string, string[]>>(data);
        }

        /// <summary>
        /// The standard OnDeserializing callback replaces the audit log list with a new empty one
        /// when deserialization starts.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing]
        private void SetDefaults(System.Runtime.Serialization.StreamingContext sc)
        {
            _auditLogEntries = new List<AuditLogEntry>();
        }

        public byte[] Serialize()
        {
            using (var serialized = new MemoryStream())
            {
                // The protobuf-net Serializer writes this instance's protobuf members into memory,
                // which are then returned as a byte array.
                Serializer.Serialize(serialized, this);
                return serialized.ToArray();
            }
        }

        public void Deserialize(byte[] data)
        {
            var resumeData = DeserializeWithProtobuf(data);
            if (resumeData != null)
            {
                _randomNumbers = resumeData.RandomNumbers;
                _localDates = resumeData.LocalDates;
                // LocalDateOffsets and LocalDates have no protobuf member of their own. After
                // decoding, offsets come back as their default null, and dates come back only
                // through LocalDatesForProtobuf.
                _localDateOffsets = resumeData.LocalDateOffsets;
                _stopwatch3History = resumeData.Stopwatch3History;
                _lfqLists = resumeData.LfqLists;
                Answers = resumeData.Answers;
                LastRuntimeId = resumeData.LastRuntimeId;
                InterviewStartTime = resumeData.InterviewStartTime;
                InterviewDuration = resumeData.InterviewDuration;
                SurveyId = resumeData.SurveyId;
                RespondentKey = resumeData.RespondentKey;
                InterviewType = resumeData.InterviewType;
                _respondentData = resumeData._respondentData;
                Stopwatch3 = resumeData.Stopwatch3;
                _auditLogEntries = resumeData.AuditLogEntries;
                RequestData = resumeData.RequestData;

                return;
            }

            // When decoding fails, only these collections are reset. Scalar fields, the audit log,
            // LfqLists and RequestData keep their current values.
            Answers = new List<KeyValuePair<string, InterviewData>>();
            _localDates = Array.Empty<DateTime>();
            _stopwatch3History = Array.Empty<double>();
            _respondentData = new List<KeyValuePair<string, string[]>>();
            RandomNumbers = Array.Empty<int>();
        }

        /// <summary>
        /// Only ProtoException is turned into a null result; any other exception reaches the
        /// caller.
        /// </summary>
        private static ResumeData DeserializeWithProtobuf(byte[] data)
        {
            using (var serialized = new MemoryStream(data))
            {
                try
                {
                    using (var stream = new MemoryStream(data))
                    {
                        return Serializer.Deserialize<ResumeData>(stream);
                    }
                }
                catch (ProtoException)
                {

                }
                return null;
            }
        }
    }
}
