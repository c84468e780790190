/*
 * Creates an IField from a position, a length, a fraction and options.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IFieldFactory
    {
        IField CreateField(int position, int length, int fraction, FieldOptions options);
    }
}
