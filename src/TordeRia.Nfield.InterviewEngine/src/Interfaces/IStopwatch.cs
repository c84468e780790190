/*
 * Declares a restartable stopwatch whose elapsed time is a double.
 */
namespace TordeRia.Nfield.InterviewEngine.Interfaces
{
    public interface IStopwatch
    {
        double Elapsed { get; }

        void Restart();
    }
}
