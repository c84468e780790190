/*
 * Argument that wraps a single IField.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    internal interface IFieldArgument : IArgument
    {
        IField Field { get; }
    }
}
