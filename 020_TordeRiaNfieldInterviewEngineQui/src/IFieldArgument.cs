/*
 * An argument that wraps one IField.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
    public interface IFieldArgument : IArgument
    {

        IField Field { get; }
    }
}
