/*
 * Builds an IField from position, length, fraction and options.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IFieldFactory
    {
        IField CreateField(int position, int length, int fraction, FieldOptions options);
    }
}
