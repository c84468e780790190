/*
 * Field layout: position, length, fraction and options, all read-only.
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
