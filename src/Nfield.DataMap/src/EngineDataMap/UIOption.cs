using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Nfield.DataMap.EngineDataMap
{
    /// <summary>
    /// One rendering option of a question, written in a questionnaire as "key=value"; a list of them
    /// is separated by ';'. The interview engine keeps the global ones in its saved state.
    /// </summary>
    [ProtoContract]
    public class UIOption
    {
        public const string OrientationKey = "orientation";
        public const string MediaKey = "media";
        public const string TrackSourceKey = "tracksource";
        public const string MediaPosterKey = "mediaposter";
        /// <summary>Keys "addedinfo1" .. "addedinfo15" give the texts of a scale's points.</summary>
        public const string AddedInfoKey = "addedinfo";

        public UIOption()
        {
        }

        public UIOption(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [ProtoMember(1)]
        public string Key { get; set; }

        [ProtoMember(2)]
        public string Value { get; set; }

        /// <summary>Parses "key=value"; a text without '=' gives an option with no value.</summary>
        public static UIOption Parse(string text)
        {
            text = text ?? string.Empty;
            var index = text.IndexOf('=');
            return index < 0
                ? new UIOption(text.Trim().ToLowerInvariant(), null)
                : new UIOption(text.Substring(0, index).Trim().ToLowerInvariant(), text.Substring(index + 1).Trim());
        }

        public bool IsValidUIOption => !string.IsNullOrEmpty(Key) && Value != null;
        public bool IsOrientation => Key == OrientationKey;
        public bool IsMedia => Key == MediaKey;
        public bool IsTrackSource => Key == TrackSourceKey;
        public bool IsMediaPoster => Key == MediaPosterKey;

        public KeyValuePair<string, string> ToKeyValuePair() => new KeyValuePair<string, string>(Key, Value);

        public override string ToString() => Key + "=" + Value;
    }
}
