/*
 * Declares a single sleep call that takes a duration in milliseconds.
 */
namespace System.Threading
{
	public interface ISleep
	{
		void Sleep(int milliseconds);
	}
}
