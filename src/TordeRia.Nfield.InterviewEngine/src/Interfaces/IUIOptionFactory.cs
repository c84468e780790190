/*
 * Declares building a UIOption from a string value.
 */
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public interface IUIOptionFactory
    {
        UIOption Build(string value);
    }
}
