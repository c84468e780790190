/*
 * Wraps thread sleeping behind an interface so callers can substitute it.
 */
namespace System.Threading
{
    public interface ISleep
    {
        void Sleep(int milliseconds);
    }
}
