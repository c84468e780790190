/*
 * Describes a field by its position, length, fraction and FieldOptions flags.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IField
    {

        int Position { get; }

        int Length { get; }
        int Fraction { get; }

        FieldOptions Options { get; }
    }
}
