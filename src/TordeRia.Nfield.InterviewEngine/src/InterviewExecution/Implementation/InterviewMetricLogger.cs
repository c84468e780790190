/*
 * Times a unit of interview work and reports it through the supplied metric callback, together
 * with the interview context and an amount. The report happens only once, on asynchronous
 * disposal. Count and duration come from optional callbacks when these are given. Otherwise they
 * come from the Amount and ElapsedMilliseconds members, with the stopwatch as the last fallback
 * for duration.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using TordeRia.Nfield.InterviewEngine.Helpers;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
	internal sealed class InterviewMetricLogger : IAsyncDisposable
	{
		private readonly Func<IInterviewContext, int, long, Task> _recordInterviewingMetric;
		private readonly IInterviewContext _interviewContext;
		private readonly Stopwatch _stopwatch;
		private readonly bool _logWhenCountIsZero;
		private readonly Func<int> _getAmountCallback;
		private readonly Func<long> _getElapsedMillisecondsCallback;
		private int disposeCalled_;
		/// <summary>
		/// When set and no elapsed callback exists, this replaces the stopwatch reading at
		/// disposal.
		/// </summary>
		public long? ElapsedMilliseconds;
		public int Amount { get; set; }


		public InterviewMetricLogger(Func<IInterviewContext, int, long, Task> recordInterviewingMetric,IInterviewContext interviewContext)
			: this(recordInterviewingMetric, interviewContext, true, true)
		{
		}

		/// <summary>
		/// With startStopwatch false, timing begins only after StartTimer. With logWhenCountIsZero
		/// false, the report is skipped when the amount is zero or negative.
		/// </summary>
		public InterviewMetricLogger(Func<IInterviewContext, int, long, Task> recordInterviewingMetric, IInterviewContext interviewContext, bool logWhenCountIsZero,bool startStopwatch,Func<int> getAmountCallback = null,Func<long> getElapsedMillisecondsCallback = null)
		{
			Ensure.ArgumentNotNull(recordInterviewingMetric, nameof(recordInterviewingMetric));
			Ensure.ArgumentNotNull(interviewContext, nameof(interviewContext));

			_interviewContext = interviewContext;
			_recordInterviewingMetric = recordInterviewingMetric;
			_stopwatch = startStopwatch ? Stopwatch.StartNew() : new Stopwatch();
			_logWhenCountIsZero = logWhenCountIsZero;
			_getAmountCallback = getAmountCallback;
			_getElapsedMillisecondsCallback = getElapsedMillisecondsCallback;
		}

		public void StartTimer()
		{
			_stopwatch.Start();
		}

		public void StopTimer()
		{
			_stopwatch.Stop();
		}

		public TimeSpan Elapsed
		{
			get
			{
				// Unlike disposal, this ignores the ElapsedMilliseconds field.
				if (_getElapsedMillisecondsCallback != null)
				{
					return TimeSpan.FromMilliseconds(_getElapsedMillisecondsCallback());
				}
				return _stopwatch?.Elapsed ?? TimeSpan.Zero;
			}
		}

		public async ValueTask DisposeAsync()
		{
			// Interlocked.Exchange lets only the first caller, which sees 0, stop the timer and
			// record; any later or concurrent call returns at once.
			if (Interlocked.Exchange(ref disposeCalled_, 1) == 1) return;

			_stopwatch.Stop();
			var amount = _getAmountCallback?.Invoke() ?? Amount;
			// Callback first, then ElapsedMilliseconds, then the stopwatch. For example, with no
			// callback and ElapsedMilliseconds null, a stopwatch at 1500 ms reports 1500.
			var elapsedMilliseconds = _getElapsedMillisecondsCallback?.Invoke() ?? ElapsedMilliseconds ?? _stopwatch.ElapsedMilliseconds;

			if (_logWhenCountIsZero || amount > 0)
			{
				await _recordInterviewingMetric(_interviewContext, amount, elapsedMilliseconds);
			}
			GC.SuppressFinalize(this);
		}
	}
}
