/*
 * Declares a queue contract that adds a second dequeue call, a Close call and an IsClosed flag on
 * top of IQueue, and gains disposal plus IsDisposed through IQueryDisposed.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Collections.Generic
{
	/// <summary>
	/// Interface for a blocking queue
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Is supposed to mimick a queue")]
	[SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Is supposed to mimick a queue instead of a collection")]
	public interface IBlockingQueue<T> : IQueue<T>, IQueryDisposed
	{
		T BlockingDequeue();
		void Close();

		bool IsClosed { get; }
	}
}
