/*
 * Field layout record of position, length, fraction and options, read from a stream or built by
 * FieldFactory.
 */
using System.IO;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal sealed class Field : IField
    {
        public static IField ReadFromStream(Stream reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            // Reads four 32-bit values, 16 bytes in all, in this order. Object initializer
            // assignments run left to right, so the order matches the stream.
            return new Field {Position = reader.ReadInt32(), Length = reader.ReadInt32(), Fraction = reader.ReadInt32(), Options = (FieldOptions)reader.ReadInt32() };
        }

        public int Position { get; set; }
        public int Length { get; set; }
        public int Fraction { get; set; }
        public FieldOptions Options { get; set; }
    }
}
