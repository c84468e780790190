/*
 * Offers the same eight operations as the framework Queue<T>. Because it also inherits the
 * non-generic ICollection, implementers must supply both CopyTo(T[], int) and
 * ICollection.CopyTo(Array, int), along with Count, SyncRoot and IsSynchronized.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Collections.Generic
{
	/// <summary>
	/// Interface for a standard queue, mimicking the <see cref="Queue" /> class.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Is supposed to mimick a queue")]
	[SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Is supposed to mimick a queue instead of a collection")]
	public interface IQueue<T> : IEnumerable<T>, ICollection
	{
		void Clear();
		bool Contains(T item);
		void CopyTo(T[] array, int arrayIndex);
		T Dequeue();
		void Enqueue(T item);
		T Peek();
		T[] ToArray();
		void TrimExcess();
	}
}
