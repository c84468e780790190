using TordeRia.Nfield.InterviewEngine.Interfaces;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	/// <summary>
	/// Reports elapsed seconds from a System.Diagnostics.Stopwatch; a new instance is not running,
	/// so Elapsed stays 0 until Restart resets and starts it.
	/// </summary>
	public class DefaultStopwatch : IStopwatch
	{
		private readonly System.Diagnostics.Stopwatch _stopwatch;
		public DefaultStopwatch()
		{
			_stopwatch = new System.Diagnostics.Stopwatch();
		}

		public double Elapsed
		{
			get
			{
				return _stopwatch.Elapsed.TotalSeconds;
			}
		}

		public void Restart()
		{
			_stopwatch.Restart();
		}
	}
}
