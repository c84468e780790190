/*
 * A field descriptor of four integers: position, length, fraction and option flags. It is built
 * either from the stream here or directly by FieldFactory.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal sealed class Field : IField
    {
        public int Position { get; set; }

        public int Length { get; set; }

        public int Fraction { get; set; }

        public FieldOptions Options { get; set; }

        /// <summary>
        /// Reads four Int32 values in this fixed order; the fourth is cast to FieldOptions without
        /// range checking.
        /// </summary>
        public static IField ReadFromStreamReader(IStreamReader reader)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            return new Field
            {
                Position = reader.ReadInt32(),
                Length = reader.ReadInt32(),
                Fraction = reader.ReadInt32(),
                Options = (FieldOptions)reader.ReadInt32()
            };
        }
    }
}
