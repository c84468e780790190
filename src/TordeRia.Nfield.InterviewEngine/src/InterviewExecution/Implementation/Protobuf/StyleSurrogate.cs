/*
 * Carries a Style's six properties for protobuf-net. To copies a Style into the surrogate and From
 * copies it back, with null mapping to null in both directions. AddSharedTypes registers this
 * surrogate for Style.
 */
using TordeRia.Nfield.InterviewEngine.QuickCode;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation.Protobuf
{
    [ProtoContract(AsReferenceDefault = true)]
    class StyleSurrogate
    {
        /// <summary>
        /// Member numbers 1 to 6 fix the stored layout. A new Style property needs a new number
        /// here plus an assignment in both converters, or it is lost on a round trip.
        /// </summary>
        [ProtoMember(1)]
        public string StyleId { get; set; }

        [ProtoMember(2)]
        public int ForegroundColor { get; set; }

        [ProtoMember(3)]
        public int BackgroundColor { get; set; }

        [ProtoMember(4)]
        public string FontName { get; set; }

        [ProtoMember(5)]
        public int FontSizeInPoints { get; set; }

        [ProtoMember(6)]
        public FontStyles FontStyle { get; set; }

        [ProtoConverter]
        public static StyleSurrogate To(Style style)
        {
            return
                style != null
                    ? new StyleSurrogate
                        {
                            StyleId = style.StyleId,
                            BackgroundColor = style.BackgroundColor,
                            ForegroundColor = style.ForegroundColor,
                            FontName = style.FontName,
                            FontSizeInPoints = style.FontSizeInPoints,
                            FontStyle = style.FontStyle
                        }
                    : null;
        }

        [ProtoConverter]
        public static Style From(StyleSurrogate style)
        {
            // Builds a new Style from the same six values; any Style property not listed here is
            // not restored.
            return
                style != null
                    ? new Style
                    {
                        StyleId = style.StyleId,
                        BackgroundColor = style.BackgroundColor,
                        ForegroundColor = style.ForegroundColor,
                        FontName = style.FontName,
                        FontSizeInPoints = style.FontSizeInPoints,
                        FontStyle = style.FontStyle
                    }
                    : null;

            
        }

    }
}
