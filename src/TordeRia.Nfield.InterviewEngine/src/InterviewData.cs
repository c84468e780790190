/*
 * A protobuf-net contract holding one screen's interview state: its identifiers, history position,
 * template and answers. Member number 2 is unused, so existing numbers must stay unchanged to keep
 * serialized data readable. Two instances count as equal when the hash codes of a string built
 * from all their fields match.
 */
namespace TordeRia.Nfield.InterviewEngine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using ProtoBuf;

    [ProtoContract(Name = "InterviewData", AsReferenceDefault = true)]
    [Serializable]
    public class InterviewData
    {
        [ProtoMember(1)]
        public string InterviewId { get; set; }

        [ProtoMember(3)]
        public string RequestId { get; set; }

        [ProtoMember(4)]
        public string ScreenId { get; set; }

        [ProtoMember(5)]
        public int HistoryOrder { get; set; }

        [ProtoMember(6)]
        public string Template { get; set; }

        [ProtoMember(7)]
        public IEnumerable<Answer> Answers { get; set; }

        public InterviewData()
        {
            // Starting with an empty list lets GetHashCode and Equals work on a new instance. If
            // Answers is later set to null, the foreach in GetHashCode throws.
            Answers = new List<Answer>();
        }

        public override bool Equals(object obj)
        {
            var value = obj as InterviewData;
            if (value == null) return false;
            else return GetHashCode().Equals(value.GetHashCode());
        }

        public override int GetHashCode()
        {
            var ss = new StringBuilder();

            // The length prefix keeps field boundaries apart. With InterviewId "ab" and RequestId
            // "c" the text is "2ab1c", but with "a" and "bc" it is "1a2bc". Both null and empty
            // give "0".
            ss.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", InterviewId?.Length ?? 0, InterviewId); 
            ss.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", RequestId?.Length ?? 0, RequestId); 
            ss.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", ScreenId?.Length ?? 0, ScreenId);
            ss.AppendFormat(CultureInfo.InvariantCulture, "{0}", HistoryOrder);
            ss.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", Template?.Length ?? 0, Template);

            foreach (var a in Answers)
            {
                // Answers are added in sequence order as "id;value;", so the same answers in a
                // different order produce a different hash.
                ss.AppendFormat(CultureInfo.InvariantCulture, "{0};{1};", a.AnswerId, a.Value);
            }

            return ss.ToString().GetHashCode();
        }
    }
}
